/*
 * Defines eventgarnevex, the in-memory form of an event that StockageLocal reads and writes. It
 * also defines SimpleListItem2Adapter, which shows events as list rows sorted by their start text.
 * Each row shows the title, the project, the description up to "Voir les tâches", and the start
 * and end times. A map button for the location and an optional photo are included, all on a
 * rounded background in the event's colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace jalravex
{

	/**
	  * Classe pour gerer l'affichage d'un évènement
	  **/
	public class eventgarnevex
	{
		public string stId {set;get;}
		public string titre { get; set; }
		public string descriptionprojet { get; set; }
		public string description { get; set; }
		public string location { get; set; }
		public string datestart { get; set; }
		public string dateend { get; set; }
		public string datemodification { get; set; }
		public string telfixe { get; set; }
		public string telmob { get; set; }
		public string couleur { get; set; }
		public string ImageUrl { get; set; }
		public string TaskUrl{ get; set; }
		public bool isSynchronised { get; set; }
		/// <summary>
		/// Action entries; the VoirLesTaches screen stores each one as "label$£€html".
		/// </summary>
		public List<string> actionrealise { get; set; }
		public Android.Graphics.Bitmap ImageBitmap { get; set; }
	}

	public class SimpleListItem2Adapter : BaseAdapter<eventgarnevex>
	{
		
		readonly List<eventgarnevex> _eventgarnevexs;
		readonly Activity _activity;


		public SimpleListItem2Adapter(Activity activity, IEnumerable<eventgarnevex> eventgarnevexs)
		{
			// Events are copied and sorted by datestart as strings, so the order is chronological
			// only when the stored format sorts correctly as text.
			_eventgarnevexs = eventgarnevexs.OrderBy(s => s.datestart).ToList();
			_activity = activity;
		}

		public override long GetItemId(int position)
		{
			// The row position serves as the id.
			return position;
		}


		public override eventgarnevex this[int index]
		{
			get { return _eventgarnevexs[index]; }
		}

		public override int Count
		{
			get { return _eventgarnevexs.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView;

			if (view == null)
			{
				view = _activity.LayoutInflater.Inflate(Resource.Layout.simple_list_item2, null);
			}

			var eventgarnevex = _eventgarnevexs[position];
			view.FindViewById<TextView>(Resource.Id.text1).Text = eventgarnevex.titre;
			view.FindViewById<TextView>(Resource.Id.text2).Text = eventgarnevex.descriptionprojet;
			view.FindViewById<TextView>(Resource.Id.description).Text = eventgarnevex.description.Split(new String[] { "Voir les tâches" }, StringSplitOptions.None)[0];
			TextView timeenvent = view.FindViewById<TextView>(Resource.Id.timeevent);
			// Dates are expected as "<date> <time>" with seconds, and the time loses its last
			// three characters, so "... 09:30:00" shows as "09:30". A date without a space throws
			// IndexOutOfRangeException.
			string sttime =  eventgarnevex.datestart.Split(new char[] { ' ' })[1];
			string sttimeend =  eventgarnevex.dateend.Split(new char[] { ' ' })[1];
			sttime= sttime.Substring(0, sttime.Length - 3);
			sttimeend = sttimeend.Substring(0, sttimeend.Length - 3);
			timeenvent.Text = sttime+" - "+sttimeend;
			// The colour is stored with an "x" before its hex digits, so "0xFF3366" gives
			// "#FF3366".
			string stcolor = "#"+eventgarnevex.couleur.Split(new char[] { 'x' })[1];
			Button btnlocalisationevnt = view.FindViewById<Button>(Resource.Id.localisation);
			// A recycled row keeps the handler it got when it was made.
			if (convertView == null)
				btnlocalisationevnt.Click+= VoirCarte;
			btnlocalisationevnt.Focusable=false;
			btnlocalisationevnt.FocusableInTouchMode=false;
			btnlocalisationevnt.Clickable=true;
			// A location of three characters or fewer hides the map button.
			if(eventgarnevex.location.Length>3)
			{
				btnlocalisationevnt.Text = eventgarnevex.location;
				btnlocalisationevnt.SetBackgroundColor(Android.Graphics.Color.ParseColor("#88123456"));
				btnlocalisationevnt.Visibility =  ViewStates.Visible;
			}
			else
			{
				btnlocalisationevnt.Visibility =  ViewStates.Invisible;
			}
			ImageView imageevnt = view.FindViewById<ImageView>(Resource.Id.photoevent);
			imageevnt.Visibility =  ViewStates.Invisible;
			// The photo shows only when a bitmap is loaded and ImageUrl is longer than five
			// characters.
			if((eventgarnevex.ImageBitmap != null ) && (eventgarnevex.ImageUrl!=null) && (eventgarnevex.ImageUrl.Length>5))
			{
				imageevnt.Visibility =  ViewStates.Visible;
				imageevnt.SetImageBitmap(eventgarnevex.ImageBitmap);
			}

			GradientDrawable drawable = new GradientDrawable();
			drawable.SetColor((int)Android.Graphics.Color.ParseColor(stcolor));
			drawable.SetCornerRadius(10);
			drawable.SetStroke(3, Android.Graphics.Color.White);
			view.SetBackgroundDrawable(drawable);
			return view;
		}

		/// <summary>
		/// Opens a map app through a geo: URI, using the button's text as the search query.
		/// </summary>
		private void VoirCarte(Object sender, EventArgs eventArgs)
		{
			Button btn = (Button) sender;
			var builder_uri = Android.Net.Uri.Parse("geo:0,0?q="+Android.Net.Uri.Encode(btn.Text));

			Intent intent = new Intent(Intent.ActionView, builder_uri);
			_activity.StartActivity (intent);

		}

		private void VoirPhoto(Object sender, EventArgs eventArgs)
		{

		}
}

}
