/*
 * Holds an older form-based task screen and the bridge classes used by VoirLesTaches.
 * VoirLesTachesV1 fills the validetache layout from the stored event, flashes its audio button,
 * and returns the date line and the comment to MainActivity. MyJSInterface exposes VoirLesTaches
 * methods to the page, and JavaScriptResult discards the values returned by EvaluateJavascript.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Media;
using Android.Views;
using Android.Graphics.Drawables;
using Java.Interop;
using Robotics.Mobile.Core.Bluetooth.LE;

namespace jalravex
{
	[Activity(Label = "VoirLesTaches")]			
	public class VoirLesTachesV1 : Activity
	{
		public List<cltaches> m_lsttaches;
		public ListView m_lsttachesview;
		public string m_idEvent;
		public string m_nom;
		public string m_prenom;
		public SignaturePad.SignaturePadView m_signature;
		private Android.Graphics.Drawables.Drawable m_dwbtn;
		private System.Timers.Timer m_timerRecordaudio;

		protected override void OnCreate(Bundle bundle)
		{
			RequestWindowFeature(WindowFeatures.NoTitle);
			base.OnCreate(bundle);


			SetContentView(Resource.Layout.validetache);

			m_lsttachesview = FindViewById<ListView>(Resource.Id.lsttaches);
			m_idEvent = Intent.GetStringExtra("idevent");
			TextView txtdate = FindViewById<TextView>(Resource.Id.date);
			TextView txtdescription = FindViewById<TextView>(Resource.Id.description);
			// This date line is built once here; SauvegardeSignature returns it at the head of the
			// description.
			txtdate.Text = "Réalisé le "+DateTime.Now+" par "+Intent.GetStringExtra("nom")+" "+Intent.GetStringExtra("prenom");
			TextView txtclient = FindViewById<TextView>(Resource.Id.client);
			TextView txtobjet = FindViewById<TextView>(Resource.Id.objet);
			eventgarnevex _evt = StockageLocal.StockReadEvent(m_idEvent);

			// The event description is stored as HTML and shown formatted.
			txtdescription.TextFormatted = Android.Text.Html.FromHtml (_evt.description);
			txtclient.Text = "Client: " + _evt.titre;
			txtobjet.Text = "Objet: " + _evt.descriptionprojet;

			FindViewById<EditText>(Resource.Id.commentaireevenement).Text = "\r\n";
			ImageButton btn = FindViewById<ImageButton>(Resource.Id.btnaudio);

			btn.Click += this.RecordAudio;
			m_dwbtn = btn.Background;
			Button btnsigner = FindViewById<Button>(Resource.Id.btnsaveandfinished);
			btnsigner.Click += this.SauvegardeSignature;
		}

		/// <summary>
		/// Highlights the button green for 500 ms and puts a linked "Enregistrement audio" line
		/// with the current time in front of the description. No audio is recorded here.
		/// </summary>
		private void RecordAudio(Object sender, EventArgs eventArgs)
		{
			
			ImageButton btn = FindViewById<ImageButton>(Resource.Id.btnaudio);
			GradientDrawable drawable = new GradientDrawable();
			drawable.SetColor((int)Android.Graphics.Color.ParseColor("#FF44ff44"));
			drawable.SetCornerRadius(10);
			drawable.SetStroke(3, Android.Graphics.Color.White);
			btn.SetBackgroundDrawable(drawable);

			m_timerRecordaudio?.Dispose();
			m_timerRecordaudio = new System.Timers.Timer();
			m_timerRecordaudio.Interval = 500;
			m_timerRecordaudio.Elapsed += this.OnTimedEventRecordAudio;
			m_timerRecordaudio.Enabled = true;
			m_timerRecordaudio.Start();

			TextView txtdescription = FindViewById<TextView>(Resource.Id.description);

			string text = "<a href='http://tasks.example'>Enregistrement audio</a> le "+DateTime.Now+"<br>";
			// Text gives the displayed characters without markup, so earlier links and formatting
			// become plain text in the new string.
			text = text +txtdescription.Text;
			txtdescription.TextFormatted = Android.Text.Html.FromHtml (text);
			txtdescription.AutoLinkMask = Android.Text.Util.MatchOptions.All;

		}

		/// <summary>
		/// One-shot timer: it stops on the first tick and restores the button on the UI thread.
		/// </summary>
		private void OnTimedEventRecordAudio(System.Object sender, System.Timers.ElapsedEventArgs e)
		{
			m_timerRecordaudio.Stop ();
			m_timerRecordaudio.Enabled = false;
			RunOnUiThread(() =>
			{
				ImageButton btn = FindViewById<ImageButton>(Resource.Id.btnaudio);
				btn.SetBackgroundDrawable (m_dwbtn);
			});

		}

		/// <summary>
		/// Returns the event id and "date line &lt;br&gt; comment" to MainActivity as the result.
		/// </summary>
		private void SauvegardeSignature(Object sender, EventArgs eventArgs)
		{
			
			TextView txtdate = FindViewById<TextView>(Resource.Id.date);
			EditText txtedit = FindViewById<EditText>(Resource.Id.commentaireevenement);
			Intent resultIntent = new Intent(this, typeof(MainActivity));
			resultIntent.PutExtra("event", m_idEvent);

			// \r\n is replaced first so a Windows line break turns into one <br>, not two:
			// "a\r\nb" becomes "a<br>b".
			txtedit.Text = txtedit.Text.Replace("\r\n", "<br>");
			txtedit.Text = txtedit.Text.Replace("\r", "<br>");
			txtedit.Text = txtedit.Text.Replace("\n", "<br>");

			resultIntent.PutExtra("description",txtdate.Text+" <br>"+txtedit.Text);

			SetResult (Result.Ok, resultIntent);
			Finish ();
		}

	}


	public class cltachesV1
	{
		public string m_Etat;
		public string m_Description;
		public string m_user;
	}

	/// <summary>
	/// Object registered as window.CSharp by VoirLesTaches. Only methods marked [Export] and
	/// [JavascriptInterface] can be called from the page. These calls run on a WebView thread
	/// rather than the UI thread, which is why EnvoyerPopOver, savedataurl and onValideTexte post
	/// their page and view work with RunOnUiThread.
	/// </summary>
	class MyJSInterface : Java.Lang.Object
	{
		Context context;
		VoirLesTaches m_this;
		public MyJSInterface(Context context,VoirLesTaches lthis)
		{
			this.context = context;
			m_this = lthis;
		}
		[Export]
		[JavascriptInterface]
		public void ShowToast(string St)
		{
			Toast.MakeText(this.context, St, ToastLength.Short).Show();
		}

		[Export]
		[JavascriptInterface]
		public void onValideTexte(string St)
		{
			m_this.onValideTexte(St);
		}

		[Export]
		[JavascriptInterface]
		public void onValideLegende(string stTitle,string St)
		{
			m_this.onValideLegende(stTitle,St);
		}

		/// <summary>
		/// Ignored while a clip is playing, so a second play tap does not restart it.
		/// </summary>
		[Export]
		[JavascriptInterface]
		public void playaudio(string St)
		{
			if(m_this._player==null)
				return;
			if (m_this._player.IsPlaying)
				return;
			
			m_this.playaudio(St);
		}

		/// <summary>
		/// Toggles the current player between paused and playing.
		/// </summary>
		[Export]
		[JavascriptInterface]
		public void pauseaudio()
		{
			if(m_this._player.IsPlaying)
			{
				m_this._player.Pause();
			}
			else
			{
				m_this._player.Start();
			}
		}

		[Export]
		[JavascriptInterface]
		public void stopaudio()
		{

			m_this._player.Stop();
		}


		/// <summary>
		/// The page's signal that index.html has loaded; it starts the replay of the event into the
		/// page.
		/// </summary>
		[Export]
		[JavascriptInterface]
		public void documentloaded()
		{
			m_this.EnvoyerPopOver();
		}

		[Export]
		[JavascriptInterface]
		public void finished()
		{
			m_this.Finished();
		}

		/// <summary>
		/// The argument is not used; VoirLesTaches.screenshot captures the page content instead.
		/// </summary>
		[Export]
		[JavascriptInterface]
		public void saveblob(string st)
		{
			m_this.screenshot();
		}

		[Export]
		[JavascriptInterface]
		public void savedataurl(string st)
		{
			m_this.savedataurl(st);
		}

		[Export]
		[JavascriptInterface]
		public void connecttodevice()
		{
			m_this.ConnectToDevice();
		}
		[Export]
		[JavascriptInterface]
		public void saveandfinished()
		{
			m_this.SaveAndFinished();
		}

	}
			

	/// <summary>
	/// Callback for EvaluateJavascript that ignores the returned value.
	/// </summary>
	class JavaScriptResult : Java.Lang.Object, IValueCallback
	{
		public void OnReceiveValue(Java.Lang.Object result)
		{
		}
	}

}
