/*
 * Runs the screen where the work done for one event is recorded, with the work shown in a local
 * HTML page inside a WebView. OnCreate reads ids, names and the online mode from the intent, loads
 * m_evt with StockageLocal.StockReadEvent, and wires the buttons and the WebView. The page calls
 * back through the "CSharp" interface; once it reports that it has loaded, EnvoyerPopOver replays
 * the task link, the description and the saved actions. Audio, camera photos, drawings and typed
 * text go to the page through fromcsharp and into m_evt.actionrealise as "label$£€html", while
 * Bluetooth LE readings go only to the page. SaveAndFinished stores m_evt as unsynchronised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using Android.Widget;
using System.IO;
using Android.Views;
using Android.Locations;
using System.Timers;
using Android.Media;
using Robotics.Mobile.Core.Bluetooth.LE;
using SignaturePad;

namespace jalravex
{
    /// <summary>
    /// Listing orientation and screen size changes keeps the activity, and with it m_evt, the
    /// recorder and the page state, alive across a rotation instead of recreating it.
    /// </summary>
    [Activity(Label = "VoirLesTaches", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class VoirLesTaches : Activity
    {
        public List<cltaches> m_lsttaches;
        public ListView m_lsttachesview;
        public string m_idEvent;
        public string m_idStaff;
        public string m_idOwner;
        public string m_nom, m_prenom;
        public SignaturePadView m_signature;

        /// <summary>
        /// Background the micro button had at start-up. It is put back on the audio, photo and text
        /// buttons when their green highlight ends.
        /// </summary>
        Drawable m_dwbtn;

        /// <summary>
        /// Prefix of upload links, taken from the "serverurl" extra. In offline mode EnvoyerPopOver
        /// swaps m_server_url + "server/uploads" for the local picture folder.
        /// </summary>
        public string m_server_url = "";

        /// <summary>
        /// Bluetooth LE adapter; getMesure disposes it and creates a fresh one on every call.
        /// </summary>
        Adapter m_adaptater = new Adapter();

        /// <summary>
        /// Starts a measurement session. Before Android 6 (API 23) location permissions need no
        /// runtime request, so scanning starts at once. On later versions the coarse and fine
        /// location permissions are requested with code 0, and OnRequestPermissionsResult
        /// continues.
        /// </summary>
        public void ConnectToDevice()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                getMesure();
                return;
            }

            string[] permissions = new string[] {
                Android.Manifest.Permission.AccessCoarseLocation,
                Android.Manifest.Permission.AccessFineLocation
            };

            RequestPermissions(permissions, 0);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Scanning starts if at least one of the two permissions was granted.
            if (requestCode == 0 && grantResults.Contains(Permission.Granted))
            {
                getMesure();
            }
        }

        /// <summary>
        /// Each timer drives one button. The audio timer ticks every second while recording; the
        /// photo and text timers fire once after 500 ms to end a green highlight.
        /// </summary>
        System.Timers.Timer m_timerRecordaudio;
        System.Timers.Timer m_timerRecordphoto;
        System.Timers.Timer m_timerRecordtexte;

        public WebView m_webView;

        public eventgarnevex m_evt;
        /// <summary>
        /// Seconds elapsed in the current audio recording, shown in m_tvlogo.
        /// </summary>
        public int m_iCompteur = 0;
        public TextView m_tvlogo;

        public MediaRecorder _recorder;
        public MediaPlayer _player;

        /// <summary>
        /// Replaces the adapter, scans for devices advertising the given service UUID and connects
        /// to each device found, on the UI thread. Once connected, services are discovered and
        /// notifications are started on the characteristic with the given UUID. Each value, with
        /// CRLF removed, is passed to the page's fromcsharptelemesure function.
        /// </summary>
        public void getMesure()
        {
            m_adaptater.UnregisterFromRuntime();
            m_adaptater.Dispose();

            m_adaptater = new Adapter();
            m_adaptater.StartScanningForDevices(Guid.Parse("0000ffb0-0000-1000-8000-00805f9b34fb"));
            m_adaptater.DeviceDiscovered += (object sender, DeviceDiscoveredEventArgs e) =>
            {
                RunOnUiThread(() =>
                {
                    m_adaptater.ConnectToDevice(e.Device);
                });
            };


            m_adaptater.DeviceConnected += (s, e) =>
            {
                var device = e.Device;

                // Reset for each connection. Once the matching characteristic is subscribed, later
                // ServicesDiscovered callbacks return before subscribing again.
                m_hascharacteristicStarted = false;
                device.ServicesDiscovered += (se, ea) =>
                {
                    try
                    {
                        System.Console.WriteLine("device.ServicesDiscovered");
                        foreach (var ss in device.Services)
                        {
                            foreach (var cc in ss.Characteristics)
                            {
                                if (cc.Uuid == "0000ffb2-0000-1000-8000-00805f9b34fb")
                                {
                                    if (m_hascharacteristicStarted == true)
                                    {
                                        return;
                                    }

                                    m_hascharacteristicStarted = true;
                                    cc.StartUpdates();
                                    cc.ValueUpdated += (sender, evt) =>
                                    {
                                        RunOnUiThread(() =>
                                        {
                                            string StringValue = evt.Characteristic.StringValue;
                                            StringValue = StringValue.Replace("\r\n", "");
                                            // The value goes inside a single-quoted JavaScript
                                            // literal, so EncodeJsString escapes it first.
                                            string ParamList = string.Format("fromcsharptelemesure('{0}')", EncodeJsString(StringValue));
                                            m_webView.EvaluateJavascript(ParamList, new JavaScriptResult());
                                        });
                                    };
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                    }
                };

                // DiscoverServices runs only while m_hasServiceDiscovered is false. Only
                // EnvoyerPopOver clears the flag, so later connections skip discovery until
                // EnvoyerPopOver runs again.
                if (m_hasServiceDiscovered == false)
                {
                    m_hasServiceDiscovered = true;
                    device.DiscoverServices();
                }
            };
        }

        internal static string EncodeJsString(string value)
        {
            var sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public void onConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            SetContentView(Resource.Layout.activity_voirlestaches);
        }

        /// <summary>
        /// Saves a drawing that the page sends as a data URL. Only the text after the first comma
        /// is Base64-decoded; with no comma, IndexOf gives -1, so the whole string is decoded. The
        /// bitmap is written at JPEG quality 100 to both the full-size file and the _thumbail file,
        /// and any error is shown as a toast.
        /// </summary>
        public void savedataurl(string stp)
        {
            try
            {
                byte[] decodedString = Android.Util.Base64.Decode(stp.Substring((stp.IndexOf(",") + 1)), Android.Util.Base64Flags.Default);
                Bitmap decodedByte = BitmapFactory.DecodeByteArray(decodedString, 0, decodedString.Length);

                DateTime date = DateTime.UtcNow.ToLocalTime();
                string strMonth = date.Month.ToString();
                string strday = date.Day.ToString();
                string strhours = date.Hour.ToString();
                string strminutes = date.Minute.ToString();
                string strsecondes = date.Second.ToString();
                // Each part is padded to two digits, so month 3 becomes "03" and file names sort
                // by time.
                if (strMonth.Length < 2)
                {
                    strMonth = "0" + strMonth;
                }
                if (strday.Length < 2)
                {
                    strday = "0" + strday;
                }
                if (strhours.Length < 2)
                {
                    strhours = "0" + strhours;
                }
                if (strminutes.Length < 2)
                {
                    strminutes = "0" + strminutes;
                }
                if (strsecondes.Length < 2)
                {
                    strsecondes = "0" + strsecondes;
                }
                // The stamp reads yyyy_MM_ddTHH_mm_ss_<staff>_<owner>_, giving
                // Photo_<stamp>_<event>.jpg in App._dir. Audio files and camera photos use the
                // same stamp.
                string sttime = date.Year + "_" + strMonth + "_" + strday + "T" + strhours + "_" + strminutes + "_" + strsecondes + "_" + m_idStaff + "_" + m_idOwner + "_";
                // App._file and App._fileThumbail are shared statics, so this replaces whatever
                // paths an earlier photo left in them.
                App._file = new Java.IO.File(App._dir, string.Format("Photo_{0}_{1}.jpg", sttime, m_idEvent));
                App._fileThumbail = new Java.IO.File(App._dir, string.Format("Photo_{0}_{1}_thumbail.jpg", sttime, m_idEvent));

                Stream os = System.IO.File.Create(App._file.AbsolutePath);
                decodedByte.Compress(Bitmap.CompressFormat.Jpeg, 100, os);
                os.Close();

                Stream ost = System.IO.File.Create(App._fileThumbail.AbsolutePath);
                decodedByte.Compress(Bitmap.CompressFormat.Jpeg, 100, ost);
                ost.Close();

                // The page call and the list change run on the UI thread, since this method is
                // reached from the JavaScript interface thread.
                RunOnUiThread(() =>
                {
                    // The markup carries the file paths: the thumbnail as the image source, and
                    // the full image in the button title.
                    String stimg = "<span class='glyphicon glyphicon-camera'></span><div style='width:266px !important;margin-left:-5px;'><img src='" + App._fileThumbail.AbsolutePath + "' style='width:256px !important;' /></div><div class='btn - group' role='group aria-label='photo'><button type = 'button' class='btn btn-default clbtnphoto' title='" + App._file.AbsolutePath + "'><span class='glyphicon glyphicon-eye-open'></span></button></div><button class='btn btn-primary clbtnlegende' style='margin-left:15px;'><span class='glyphicon glyphicon-pencil'></span></button>";
                    String paramValue = "Dessin sur photo du " + DateTime.Now + "<br>Par " + m_nom + " " + m_prenom;
                    string ParamList = string.Format("fromcsharp('{0}', \"{1}\")", EncodeJsString(paramValue), EncodeJsString(stimg));

                    m_webView.EvaluateJavascript(ParamList, new JavaScriptResult());
                    // Entries hold the label and the markup joined by "$£€"; EnvoyerPopOver and
                    // onValideLegende depend on that layout.
                    m_evt.actionrealise.Add(paramValue + "$£€" + stimg);
                });


            }
            catch (Exception err)
            {
                RunOnUiThread(() => Toast.MakeText(this, err.Message, ToastLength.Short).Show());
            }

        }

        /// <summary>
        /// Renders the whole WebView content, not only the visible part, into a bitmap and saves it
        /// as a JPEG at quality 80 under a new Photo_ name. The drawing is posted to the UI thread
        /// and runs after this method has returned.
        /// </summary>
        public Bitmap screenshot()
        {
            try
            {
                RunOnUiThread(() =>
               {
                   float webviewScale = m_webView.Scale;
                   // ContentHeight is multiplied by the current scale, and adding 0.5 before the
                   // int cast rounds the result: 1001 at scale 1.5 gives 1501.5, which becomes
                   // 1502.
                   int heightOfExportImage = (int)((m_webView.ContentHeight * webviewScale) + 0.5);


                    Bitmap b = Bitmap.CreateBitmap(m_webView.Width, heightOfExportImage, Bitmap.Config.Argb8888);
                   Canvas c = new Canvas(b);
                   m_webView.SetWillNotDraw(false);
                   m_webView.DrawingCacheEnabled = false;
                   m_webView.DrawingCacheQuality = DrawingCacheQuality.High;
                   m_webView.Draw(c);
                   m_webView.SaveEnabled = true;


                   DateTime date = DateTime.UtcNow.ToLocalTime();
                   string strMonth = date.Month.ToString();
                   string strday = date.Day.ToString();
                   string strhours = date.Hour.ToString();
                   string strminutes = date.Minute.ToString();
                   string strsecondes = date.Second.ToString();
                   if (strMonth.Length < 2)
                   {
                       strMonth = "0" + strMonth;
                   }
                   if (strday.Length < 2)
                   {
                       strday = "0" + strday;
                   }
                   if (strhours.Length < 2)
                   {
                       strhours = "0" + strhours;
                   }
                   if (strminutes.Length < 2)
                   {
                       strminutes = "0" + strminutes;
                   }
                   if (strsecondes.Length < 2)
                   {
                       strsecondes = "0" + strsecondes;
                   }
                   string sttime = date.Year + "_" + strMonth + "_" + strday + "T" + strhours + "_" + strminutes + "_" + strsecondes + "_" + m_idStaff + "_" + m_idOwner + "_";
                   App._file = new Java.IO.File(App._dir, string.Format("Photo_{0}_{1}.jpg", sttime, m_idEvent));


                   Stream os = System.IO.File.Create(App._file.AbsolutePath);
                   b.Compress(Bitmap.CompressFormat.Jpeg, 80, os);
                   os.Close();

               });
                return null;
            }
            catch (Exception err)
            {
            }
            return null;
        }

        /// <summary>
        /// Reads the intent extras, loads the event and builds the UI; after that, the page drives
        /// the screen through MyJSInterface.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_voirlestaches);
            m_lsttachesview = FindViewById<ListView>(Resource.Id.lsttaches);

            m_idEvent = Intent.GetStringExtra("idevent");
            m_idStaff = Intent.GetStringExtra("idstaff");
            m_idOwner = Intent.GetStringExtra("idowner");
            m_nom = Intent.GetStringExtra("nom");
            m_prenom = Intent.GetStringExtra("prenom");

            // Online is the default. A missing "modeonline" extra makes ToLower throw, which
            // leaves online mode on and skips reading "serverurl", so m_server_url stays empty.
            // Any value containing "false" in any case, such as "False", switches to offline.
            m_mode_online = true;
            try
            {
                if (Intent.GetStringExtra("modeonline").ToLower().Contains("false") == true)
                {
                    m_mode_online = false;
                }
                m_server_url = Intent.GetStringExtra("serverurl");
            }
            catch (Exception err)
            {
            }


            // An event that cannot be read still comes back as an object, with a null
            // actionrealise list.
            m_evt = StockageLocal.StockReadEvent(this.m_idEvent);


            init();
        }

        bool m_hasServiceDiscovered = false;
        bool m_hascharacteristicStarted = false;

        /// <summary>
        /// Wires the three buttons, configures the WebView and loads index.html from the app
        /// assets. JavaScript and DOM storage are on and the cache is off. File URLs may read other
        /// file URLs but not other origins. MyJSInterface is exposed to the page as window.CSharp.
        /// </summary>
        void init()
        {
            ImageButton micro = FindViewById<ImageButton>(Resource.Id.recordbtn);
            ImageButton photo = FindViewById<ImageButton>(Resource.Id.photobtn);
            ImageButton texte = FindViewById<ImageButton>(Resource.Id.textebtn);
            m_tvlogo = FindViewById<TextView>(Resource.Id.tvlogo);

            micro.Click += RecordAudio;
            photo.Click += RecordPhoto;
            texte.Click += RecordTexte;

            // Saved before any highlight, so the buttons can be reset to this background later.
            m_dwbtn = micro.Background;

            m_webView = FindViewById<WebView>(Resource.Id.webView1);
            m_webView.Settings.JavaScriptEnabled = true;
            m_webView.Settings.DomStorageEnabled = true;
            m_webView.Settings.CacheMode = CacheModes.NoCache;
            m_webView.Settings.LoadWithOverviewMode = false;

            m_webView.Settings.AllowContentAccess = true;
            m_webView.Settings.AllowFileAccess = true;
            m_webView.Settings.AllowFileAccessFromFileURLs = true;
            m_webView.Settings.AllowUniversalAccessFromFileURLs = false;
            m_webView.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            m_webView.Settings.UseWideViewPort = false;
            m_webView.Settings.SetSupportMultipleWindows(true);

            m_webView.SetWebChromeClient(new WebChromeClient2());
            m_webView.SetWebViewClient(new HybridWebViewClient());

            m_webView.AddJavascriptInterface(new MyJSInterface(this, this), "CSharp");

            m_webView.SetWillNotDraw(false);
            m_webView.LoadUrl("file:///android_asset/index.html");



            // Created here so RecordAudio can read Enabled before the first recording. _player
            // likewise lets the page's playaudio pass its null check.
            m_timerRecordaudio = new System.Timers.Timer();
            this._player = new MediaPlayer();
        }

        /// <summary>
        /// Returns the event id to MainActivity without saving m_evt.
        /// </summary>
        public void Finished()
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("event", m_idEvent);
            SetResult(Result.Ok, intent);
            Finish();
        }

        /// <summary>
        /// Marking the event unsynchronised makes StockWriteEvent store it as &lt;id&gt;.dat and
        /// remove any &lt;id&gt;.sdat. The event id is then returned to MainActivity.
        /// </summary>
        public void SaveAndFinished()
        {
            m_evt.isSynchronised = false;
            StockageLocal.StockWriteEvent(m_evt);
            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("event", m_idEvent);
            SetResult(Result.Ok, intent);
            Finish();
        }

        /// <summary>
        /// Called once the page reports that it has loaded. It sends the task URL to poptask, the
        /// description to fromcsharp, and then each saved action in order. Line breaks become
        /// &lt;br&gt; and double quotes become single quotes before escaping.
        /// </summary>
        public void EnvoyerPopOver()
        {
            RunOnUiThread(() =>
            {
                try
                {

                    String paramValue = "Voir les tâches";
                    string sttask = m_evt.TaskUrl;
                    sttask = sttask.Replace("\r\n", "");
                    sttask = sttask.Replace("\n", "");
                    string ParamList = string.Format("poptask('{0}', \"{1}\")", EncodeJsString(paramValue), EncodeJsString(sttask));
                    m_webView.EvaluateJavascript(ParamList, new JavaScriptResult());

                    paramValue = "Description";
                    string stdescr = m_evt.description;
                    stdescr = stdescr.Replace("\r\n", "<br>");
                    stdescr = stdescr.Replace("\n", "<br>");
                    stdescr = stdescr.Replace("\"", "'");
                    ParamList = string.Format("fromcsharp(\"{0}\", \"{1}\")", EncodeJsString(paramValue), EncodeJsString(stdescr));
                    m_webView.EvaluateJavascript(ParamList, new JavaScriptResult());

                    // Lets the next Bluetooth connection run service discovery again.
                    m_hasServiceDiscovered = false;

                    foreach (string st in m_evt.actionrealise)
                    {
                        // Each entry must contain "$£€". One without it throws at index [1], and
                        // the catch below then skips that entry and all later ones.
                        paramValue = st.Split(new string[] { "$£€" }, StringSplitOptions.None)[0];
                        string stcode = st.Split(new string[] { "$£€" }, StringSplitOptions.None)[1];
                        paramValue = paramValue.Replace("\r\n", "<br>");
                        paramValue = paramValue.Replace("\n", "<br>");
                        stcode = stcode.Replace("\r\n", "<br>");
                        stcode = stcode.Replace("\n", "<br>");
                        // The tags and &nbsp; removed here are dropped only from the copy sent to
                        // the page; m_evt keeps the stored text.
                        stcode = stcode.Replace("<p>", "");
                        stcode = stcode.Replace("</p>", "");
                        stcode = stcode.Replace("</strong>", "");
                        stcode = stcode.Replace("<strong>", "");
                        stcode = stcode.Replace("&nbsp;", "");
                        stcode = stcode.Replace("\"", "'");
                        // When offline, an upload URL such as m_server_url +
                        // "server/uploads/x.jpg" is pointed at x.jpg in App._dir.
                        if (m_mode_online == false)
                        {
                            stcode = stcode.Replace(m_server_url + "server/uploads", App._dir.AbsolutePath);
                        }
                        ParamList = string.Format("fromcsharp(\"{0}\", \"{1}\")", EncodeJsString(paramValue), EncodeJsString(stcode));
                        m_webView.EvaluateJavascript(ParamList, new JavaScriptResult());
                    }

                }
                catch (Exception)
                {
                }
            });
        }


        /// <summary>
        /// Stops and releases any current player, then plays the file at path from the start.
        /// Prepare is synchronous, so the call blocks until the file is ready, and a bad path
        /// throws to the caller.
        /// </summary>
        public void playaudio(string path)
        {
            if (this._player != null)
            {
                _player.Stop();
                _player.Release();
            }
            this._player = new MediaPlayer();
            _player.SetDataSource(path);
            _player.Prepare();
            _player.Start();
        }

        /// <summary>
        /// Toggles recording. A running audio timer means a recording is under way, so the tap
        /// stops it. Otherwise the method starts an AAC recording in an MPEG-4 container to an
        /// Audio_&lt;stamp&gt;_&lt;event&gt; file in App._dir. It then highlights the button green,
        /// hides the photo button and starts a one-second timer that shows the elapsed time.
        /// </summary>
        private void RecordAudio(object sender, EventArgs eventArgs)
        {
            ImageButton micro = FindViewById<ImageButton>(Resource.Id.recordbtn);

            if (m_timerRecordaudio.Enabled == true)
            {
                StopRecordAudio();
                return;
            }

            DateTime date = DateTime.UtcNow.ToLocalTime();
            string strMonth = date.Month.ToString();
            string strday = date.Day.ToString();
            string strhours = date.Hour.ToString();
            string strminutes = date.Minute.ToString();
            string strsecondes = date.Second.ToString();
            if (strMonth.Length < 2)
            {
                strMonth = "0" + strMonth;
            }
            if (strday.Length < 2)
            {
                strday = "0" + strday;
            }
            if (strhours.Length < 2)
            {
                strhours = "0" + strhours;
            }
            if (strminutes.Length < 2)
            {
                strminutes = "0" + strminutes;
            }
            if (strsecondes.Length < 2)
            {
                strsecondes = "0" + strsecondes;
            }
            string sttime = date.Year + "_" + strMonth + "_" + strday + "T" + strhours + "_" + strminutes + "_" + strsecondes + "_" + m_idStaff + "_" + m_idOwner + "_";
            App._fileAudio = new Java.IO.File(App._dir, string.Format("Audio_{0}_{1}.mp3", sttime, m_idEvent));

            try
            {
                _recorder = new MediaRecorder();
                _recorder.SetAudioSource(Android.Media.AudioSource.Mic);
                _recorder.SetOutputFormat(Android.Media.OutputFormat.Mpeg4);
                _recorder.SetAudioEncoder(Android.Media.AudioEncoder.Aac);
                _recorder.SetOutputFile(App._fileAudio.AbsolutePath);


                _recorder.Prepare();
                _recorder.Start();
            }
            catch (Exception err)
            {
                // If setup fails, the recorder is released and a toast shows the error; nothing
                // else changes.
                _recorder.Release();
                Toast.MakeText(this, err.Message, ToastLength.Short).Show();
                return;
            }

            GradientDrawable shape = new GradientDrawable();
            shape.SetColor((int)Color.ParseColor("#FF44ff44"));
            shape.SetCornerRadius(10);
            shape.SetStroke(3, Color.White);
            micro.SetBackgroundDrawable(shape);


            // A new timer is made for each recording. The counter starts at zero, either on first
            // use or because StopRecordAudio reset it.
            m_timerRecordaudio = new System.Timers.Timer();
            m_timerRecordaudio.Interval = 1000;
            m_timerRecordaudio.Elapsed += OnTimedEventRecordAudio;
            m_timerRecordaudio.Enabled = true;


            m_timerRecordaudio.Start();


            ImageButton photo = FindViewById<ImageButton>(Resource.Id.photobtn);
            // Hidden while recording; StopRecordAudio shows it again.
            photo.Visibility = ViewStates.Invisible;

            m_tvlogo.Text = "    00:00:00";
        }

        /// <summary>
        /// Highlights the text button. After 500 ms, OnTimedEventRecordTexte restores the button
        /// and asks the page to open text entry. Tapping again within that time disposes the
        /// pending timer and starts a new one.
        /// </summary>
        private void RecordTexte(object sender, EventArgs eventArgs)
        {
            ImageButton texte = FindViewById<ImageButton>(Resource.Id.textebtn);

            GradientDrawable shape = new GradientDrawable();
            shape.SetColor((int)Color.ParseColor("#FF44ff44"));
            shape.SetCornerRadius(10);
            shape.SetStroke(3, Color.White);
            texte.SetBackgroundDrawable(shape);


            m_timerRecordtexte?.Dispose();
            m_timerRecordtexte = new System.Timers.Timer();
            m_timerRecordtexte.Interval = 500;
            m_timerRecordtexte.Elapsed += OnTimedEventRecordTexte;
            m_timerRecordtexte.Enabled = true;

            m_timerRecordtexte.Start();
        }


        /// <summary>
        /// Same highlight-then-act pattern as RecordTexte, ending in OnTimedEventRecordPhoto, which
        /// opens the camera.
        /// </summary>
        private void RecordPhoto(object sender, EventArgs eventArgs)
        {
            ImageButton photo = FindViewById<ImageButton>(Resource.Id.photobtn);
            GradientDrawable shape = new GradientDrawable();
            shape.SetColor((int)Color.ParseColor("#FF44ff44"));
            shape.SetCornerRadius(10);
            shape.SetStroke(3, Color.White);
            photo.SetBackgroundDrawable(shape);


            m_timerRecordphoto?.Dispose();
            m_timerRecordphoto = new System.Timers.Timer();
            m_timerRecordphoto.Interval = 500;
            m_timerRecordphoto.Elapsed += OnTimedEventRecordPhoto;
            m_timerRecordphoto.Enabled = true;

            m_timerRecordphoto.Start();
        }

        /// <summary>
        /// Formats a count of seconds as hh:mm:ss with two-digit parts. For 3725 this gives 5 s, 62
        /// min and 1 h; the minutes become 62 - 60 = 2, so the result is "01:02:05". From 100 hours
        /// on, the hour part has three digits.
        /// </summary>
        public string SecondeToMinutes(int paramsec)
        {
            int secondes = paramsec % 60;
            int minutes = paramsec / 60;

            int heures = minutes / 60;
            minutes = minutes - (heures * 60);
            string stsecondes, stminutes, stheures;
            if (secondes < 10)
            {
                stsecondes = "0" + secondes;
            }
            else
            {
                stsecondes = "" + secondes;
            }
            if (minutes < 10)
            {
                stminutes = "0" + minutes;
            }
            else
            {
                stminutes = "" + minutes;
            }
            if (heures < 10)
            {
                stheures = "0" + heures;
            }
            else
            {
                stheures = "" + heures;
            }
            return stheures + ":" + stminutes + ":" + stsecondes;
        }

        /// <summary>
        /// Runs on a timer thread; the counter and the label change on the UI thread, so every
        /// update happens there.
        /// </summary>
        private void OnTimedEventRecordAudio(object sender, ElapsedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                m_iCompteur++;
                m_tvlogo.Text = "    " + SecondeToMinutes(m_iCompteur);
            });

        }

        /// <summary>
        /// Stops the timer, restores the buttons and the label, and stops and releases the
        /// recorder. It then adds the recording to the page and to m_evt.actionrealise, with the
        /// file path in the button group's title attribute.
        /// </summary>
        private void StopRecordAudio()
        {
            m_timerRecordaudio.Stop();
            m_timerRecordaudio.Enabled = false;
            ImageButton photo = FindViewById<ImageButton>(Resource.Id.photobtn);
            photo.Visibility = ViewStates.Visible;
            ImageButton micro = FindViewById<ImageButton>(Resource.Id.recordbtn);
            micro.SetBackgroundDrawable(m_dwbtn);

            m_iCompteur = 0;
            m_tvlogo.Text = "garneVex";

            _recorder.Stop();
            _recorder.Reset();
            _recorder.Release();

            string stimg = "<span class='glyphicon glyphicon-headphones' ></span><div class='btn - group' role='group' aria-label='audio' title='" + App._fileAudio.AbsolutePath + "'><button type = 'button' class='btn btn-default claudioplay'><span class='glyphicon glyphicon-play '></span></button><button type = 'button' class='btn btn-default claudiopause'><span class='glyphicon glyphicon-pause'></span></button><button type = 'button' class='btn btn-default claudiostop'><span class='glyphicon glyphicon-stop'></span></button></div><button class='btn btn-primary' style='margin-left:15px;'><span class='glyphicon glyphicon-pencil'></span></button>";
            String paramValue = "Enregistrement audio du " + DateTime.Now + "<br>Par " + m_nom + " " + m_prenom;
            string ParamList = string.Format("fromcsharp('{0}', \"{1}\")", EncodeJsString(paramValue), EncodeJsString(stimg));

            m_webView.EvaluateJavascript(ParamList, new JavaScriptResult());

            m_evt.actionrealise.Add(paramValue + "$£€" + stimg);
        }

        /// <summary>
        /// Adds or replaces a caption on the first action that contains stTitle. If the entry
        /// already has "cllegend", the text between the first "&gt;" after that word and the next
        /// "&lt;" is replaced, so "cllegend'&gt;old&lt;/div&gt;" becomes
        /// "cllegend'&gt;new&lt;/div&gt;". Otherwise a "&lt;div class='row cllegend'&gt;" holding
        /// St is inserted right after the entry's first &lt;img ...&gt; tag.
        /// </summary>
        public void onValideLegende(string stTitle, string St)
        {
            for (int cpt = 0; cpt < m_evt.actionrealise.Count; cpt++)
            {
                string st = m_evt.actionrealise[cpt];
                // stTitle is matched anywhere in the entry, label or markup, and only the first
                // matching entry that can take a caption is changed.
                if (st.Contains(stTitle) == true)
                {

                    if (st.Contains("cllegend") == true)
                    {
                        int pos = st.IndexOf("cllegend");
                        if (pos > 0)
                        {
                            for (int i = pos; i < st.Length; i++)
                            {
                                if (st.Substring(i, 1) == ">")
                                {
                                    string stn = st.Substring(0, i + 1);
                                    stn = stn + St;
                                    int lastpos = st.Substring(i + 1).IndexOf("<");
                                    // With no "<" after the caption text the entry is left
                                    // unchanged, but the search still ends.
                                    if (lastpos >= 0)
                                    {
                                        lastpos += i + 1;
                                        stn = stn + st.Substring(lastpos, st.Length - lastpos);
                                        m_evt.actionrealise[cpt] = stn;
                                    }
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        int pos = st.IndexOf("<img");
                        // pos > 0 skips a match at index 0, which a "label$£€html" entry cannot
                        // have.
                        if (pos > 0)
                        {
                            for (int i = pos; i < st.Length; i++)
                            {
                                if (st.Substring(i, 1) == ">")
                                {
                                    string stn = st.Substring(0, i + 1);

                                    stn = stn + "<div class='row cllegend'>" + St + "</div>";
                                    stn = stn + st.Substring(i + 1, st.Length - (i + 1));
                                    m_evt.actionrealise[cpt] = stn;
                                    return;
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Shows the typed text on the page as given, but stores it wrapped in a white box div, so
        /// after a reload EnvoyerPopOver shows the wrapped form.
        /// </summary>
        public void onValideTexte(string St)
        {
            RunOnUiThread(() =>
            {
                String paramValue = "Enregistrement écrit du " + DateTime.Now + "<br>Par " + m_nom + " " + m_prenom;
                string ParamList = string.Format("fromcsharp(\"{0}\", \"{1}\")", EncodeJsString(paramValue), EncodeJsString(St));
                m_webView.EvaluateJavascript(ParamList, new JavaScriptResult());
                St = "<div style='background-color:#fff;padding:10px;border-radius:6px;color:#444;'>" + St + "</div>";
                m_evt.actionrealise.Add(paramValue + "$£€" + St);
            });
        }

        /// <summary>
        /// One-shot timer: it stops itself on the first tick, then the UI thread restores the
        /// button and calls the page's recordtexte().
        /// </summary>
        private void OnTimedEventRecordTexte(object sender, ElapsedEventArgs e)
        {
            m_timerRecordtexte.Stop();
            m_timerRecordtexte.Enabled = false;

            RunOnUiThread(() =>
            {
                ImageButton texte = FindViewById<ImageButton>(Resource.Id.textebtn);
                texte.SetBackgroundDrawable(m_dwbtn);

                m_webView.EvaluateJavascript("recordtexte()", new JavaScriptResult());
            });

        }

        /// <summary>
        /// One-shot like the text timer. On the UI thread it builds new Photo_ paths and opens the
        /// camera with request code 10, asking it to write the full image to App._file.
        /// </summary>
        private void OnTimedEventRecordPhoto(object sender, ElapsedEventArgs e)
        {
            m_timerRecordphoto.Stop();
            m_timerRecordphoto.Enabled = false;

            RunOnUiThread(() =>
            {
                ImageButton photo = FindViewById<ImageButton>(Resource.Id.photobtn);
                photo.SetBackgroundDrawable(m_dwbtn);

                Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                DateTime date = DateTime.UtcNow.ToLocalTime();
                string strMonth = date.Month.ToString();
                string strday = date.Day.ToString();
                string strhours = date.Hour.ToString();
                string strminutes = date.Minute.ToString();
                string strsecondes = date.Second.ToString();
                if (strMonth.Length < 2)
                {
                    strMonth = "0" + strMonth;
                }
                if (strday.Length < 2)
                {
                    strday = "0" + strday;
                }
                if (strhours.Length < 2)
                {
                    strhours = "0" + strhours;
                }
                if (strminutes.Length < 2)
                {
                    strminutes = "0" + strminutes;
                }
                if (strsecondes.Length < 2)
                {
                    strsecondes = "0" + strsecondes;
                }
                string sttime = date.Year + "_" + strMonth + "_" + strday + "T" + strhours + "_" + strminutes + "_" + strsecondes + "_" + m_idStaff + "_" + m_idOwner + "_";
                App._file = new Java.IO.File(App._dir, string.Format("Photo_{0}_{1}.jpg", sttime, m_idEvent));
                App._fileThumbail = new Java.IO.File(App._dir, string.Format("Photo_{0}_{1}_thumbail.jpg", sttime, m_idEvent));

                intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(App._file));
                StartActivityForResult(intent, 10);
            });
        }

        /// <summary>
        /// Handles the camera result. Unless the capture was cancelled, the photo is announced to
        /// the media scanner and passed to BitmapHelpers with 1920. A thumbnail is then made from
        /// it, and the entry is shown on the page and added to m_evt.actionrealise, using the paths
        /// left in App._file and App._fileThumbail.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode,
             Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == 10)
            {
                if (resultCode == Result.Canceled)
                {
                    return;
                }
                var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                Android.Net.Uri contentUri = Android.Net.Uri.FromFile(App._file);
                mediaScanIntent.SetData(contentUri);
                this.SendBroadcast(mediaScanIntent);

                BitmapHelpers.LoadAndResizeNoThumbailBitmap(App._file.Path, 1920);

                BitmapHelpers.LoadAndResizeThumbailBitmap(App._fileThumbail.Path, App._file.AbsolutePath);



                String stimg = "<span class='glyphicon glyphicon-camera'></span><div style='width:266px !important;margin-left:-5px;'><img src='" + App._fileThumbail.AbsolutePath + "' style='width:256px !important;' /></div><div class='btn - group' role='group aria-label='photo'><button type = 'button' class='btn btn-default btn-primary clbtnphoto' title='" + App._file.AbsolutePath + "'><span class='glyphicon glyphicon-edit'></span></button></div><button class='btn btn-primary clbtnlegende' style='margin-left:15px;'><span class='glyphicon glyphicon-tag'></span></button>";
                String paramValue = "Prise photo du " + DateTime.Now + "<br>Par " + m_nom + " " + m_prenom;
                string ParamList = string.Format("fromcsharp('{0}', \"{1}\")", EncodeJsString(paramValue), EncodeJsString(stimg));

                m_webView.EvaluateJavascript(ParamList, new JavaScriptResult());

                m_evt.actionrealise.Add(paramValue + "$£€" + stimg);

                System.GC.Collect();
            }
        }

        private void SauvegardeSignature(object sender, EventArgs eventArgs)
        {
            TextView tvdescription = FindViewById<TextView>(Resource.Id.textView1);
            EditText txtedit = FindViewById<EditText>(Resource.Id.editTextSignatureDescription);

            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("event", m_idEvent);


            txtedit.Text = txtedit.Text.Replace("\r\n", "<br>");
            txtedit.Text = txtedit.Text.Replace("\r", "<br>");
            txtedit.Text = txtedit.Text.Replace("\n", "<br>");

            intent.PutExtra("description", tvdescription.Text + " <br>" + txtedit.Text);



            SetResult(Result.Ok, intent);
            Finish();
        }

        /// <summary>
        /// Set in OnCreate; when it is false, EnvoyerPopOver rewrites server upload links to local
        /// files.
        /// </summary>
        public bool m_mode_online;
    }


    public class cltaches
    {
        public string m_Etat;
        public string m_Description;
        public string m_user;
    }
}
