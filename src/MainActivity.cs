/*
 * Keeps the event list. On creation it makes the pictures and settings folders and shows the main
 * layout. It lists every event stored in the settings folder in a native ListView and, once the
 * page in the WebView is loaded, in that page through addevent calls. Nothing here sets
 * isWebViewLoaded; a 200 ms timer polls it and reruns ShowEvents on the UI thread when it turns
 * true. The page reaches the activity through the object registered as CSharp, and times given by
 * SaveStartEvent and SaveEndEvent wait in fields until SaveEvent writes them into a stored event.
 * Results from the task screens append any returned description and refresh both lists.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;

namespace jalravex
{
	[Activity(Label = "garneVex", MainLauncher = true)]
	public class MainActivity : Activity
	{
		/// <summary>Launch extras handed on to the task screen.</summary>
		static readonly string[] LaunchExtras = { "nom", "prenom", "idstaff", "idowner", "modeonline", "serverurl" };

		public bool isWebViewLoaded = false;
		WebView m_webView;
		ListView m_lstevents;
		SimpleListItem2Adapter m_adapter;
		System.Timers.Timer m_timerLoaded;
		long m_start, m_end;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			StockageLocal.CreateDirectoryForPictures();
			StockageLocal.CreateDirectoryForSettings();
			SetContentView(Resource.Layout.main);

			m_lstevents = FindViewById<ListView>(Resource.Id.lstevents);
			m_lstevents.ItemClick += OnEventClick;

			m_webView = FindViewById<WebView>(Resource.Id.webViewMain);
			m_webView.Settings.JavaScriptEnabled = true;
			m_webView.Settings.DomStorageEnabled = true;
			m_webView.SetWebViewClient(new HybridWebViewClient());
			m_webView.AddJavascriptInterface(new MyJSInterfaceMain(this, this), "CSharp");
			m_webView.LoadUrl("file:///android_asset/main.html");

			// The first call fills only the native list, as the page is not yet loaded; the
			// timer's later call sends the events to the page.
			ShowEvents();

			// The page calls documentloaded when it is ready for the events.
			m_timerLoaded = new System.Timers.Timer(200);
			m_timerLoaded.Elapsed += (sender, e) =>
			{
				if (!isWebViewLoaded)
					return;
				m_timerLoaded.Stop();
				RunOnUiThread(ShowEvents);
			};
			m_timerLoaded.Start();
		}

		/// <summary>
		/// Lists every stored event and, once the page is loaded, hands each one to it.
		/// </summary>
		public void ShowEvents()
		{
			// A file named 42.sdat, for example, yields the id 42 for StockReadEvent.
			var events = Directory.GetFiles(App._dirsettings.Path)
				.Where(f => f.EndsWith(".dat") || f.EndsWith(".sdat"))
				.Select(f => StockageLocal.StockReadEvent(System.IO.Path.GetFileNameWithoutExtension(f)));
			m_adapter = new SimpleListItem2Adapter(this, events);
			m_lstevents.Adapter = m_adapter;

			if (!isWebViewLoaded)
				return;
			m_webView.EvaluateJavascript("clearevents()", new JavaScriptResultMain());
			for (int i = 0; i < m_adapter.Count; i++)
			{
				eventgarnevex evt = m_adapter[i];
				string[] values = { evt.stId, evt.titre, evt.descriptionprojet, evt.datestart, evt.dateend, evt.location, evt.telfixe, evt.telmob };
				// Each of the eight values, null taken as empty, goes through EncodeJsString
				// inside single quotes, so values A and B start the call as addevent('A','B'.
				m_webView.EvaluateJavascript("addevent('" + string.Join("','", values.Select(v => VoirLesTaches.EncodeJsString(v ?? ""))) + "')", new JavaScriptResultMain());
			}
		}

		public void OpenEvent(string id)
		{
			var intent = new Intent(this, typeof(VoirLesTaches));
			intent.PutExtra("idevent", id);
			// Extras absent from this activity's own intent are passed on as null.
			foreach (string extra in LaunchExtras)
				intent.PutExtra(extra, Intent.GetStringExtra(extra));
			StartActivityForResult(intent, 0);
		}

		void OnEventClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			var intent = new Intent(this, typeof(VoirLesTachesV1));
			intent.PutExtra("idevent", m_adapter[e.Position].stId);
			intent.PutExtra("nom", Intent.GetStringExtra("nom"));
			intent.PutExtra("prenom", Intent.GetStringExtra("prenom"));
			StartActivityForResult(intent, 1);
		}

		public void SaveStartEvent(long ms)
		{
			m_start = ms;
		}

		public void SaveEndEvent(long ms)
		{
			m_end = ms;
		}

		static string LocalDate(long ms)
		{
			// Milliseconds since the Unix epoch, shown in the phone's local time zone with a
			// 24-hour clock.
			return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// Stores the times last given by the page as the event's start and end.
		/// </summary>
		public void SaveEvent(string id)
		{
			// m_start and m_end are read when the action runs; if the page never sent them they
			// are 0, the Unix epoch.
			RunOnUiThread(() =>
			{
				eventgarnevex evt = StockageLocal.StockReadEvent(id);
				evt.datestart = LocalDate(m_start);
				evt.dateend = LocalDate(m_end);
				evt.isSynchronised = false;
				StockageLocal.StockWriteEvent(evt);
				ShowEvents();
			});
		}

		public void VoirCarte(string address)
		{
			StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("geo:0,0?q=" + Android.Net.Uri.Encode(address))));
		}

		public void OpenTelephone(string number)
		{
			StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number)));
		}

		/// <summary>
		/// The validation screen returns a description, added to the event's own.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (resultCode == Result.Ok && data.GetStringExtra("description") != null)
			{
				eventgarnevex evt = StockageLocal.StockReadEvent(data.GetStringExtra("event"));
				// Texts A and B give A <br>B.
				evt.description += " <br>" + data.GetStringExtra("description");
				evt.isSynchronised = false;
				StockageLocal.StockWriteEvent(evt);
			}
			// Runs for every result, cancelled ones included.
			ShowEvents();
		}
	}
}
