// Stand-in for Mono.Android (the Android.* namespaces): only the members that the app calls.
// Activities run on Stubs.Phone, layouts are inflated from Resources/layout/*.axml, images are
// SkiaSharp bitmaps, and the WebView records what it is given instead of running a page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using SkiaSharp;
using Stubs;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
		}
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	public enum Result { Canceled = 0, Ok = -1 }

	public class Activity : Context
	{
		internal Activity Caller;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;

		public Intent Intent { get; set; }
		public View ContentView { get; private set; }
		public LayoutInflater LayoutInflater => new LayoutInflater(this);

		protected virtual void OnCreate(OS.Bundle savedInstanceState) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }
		internal void Create() => OnCreate(null);
		internal void Deliver(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		public bool RequestWindowFeature(WindowFeatures feature) => true;
		public void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null);
		public T FindViewById<T>(int id) where T : View => ContentView.FindViewById<T>(id);
		/// <summary>
		/// Runs the action at once on the calling thread, under the Phone.Ui lock; Android instead
		/// posts it to the UI thread's queue when called from another thread.
		/// </summary>
		public void RunOnUiThread(Action action) { lock (Phone.Ui) action(); }
		public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
		public void Finish() => Phone.Finish(this);
		public void StartActivity(Intent intent) => Phone.Start(intent, this, -1);
		public void StartActivityForResult(Intent intent, int requestCode) => Phone.Start(intent, this, requestCode);
		public void SendBroadcast(Intent intent) => Phone.Broadcasts.Add(intent.ToString());
		public void RequestPermissions(string[] permissions, int requestCode) => Phone.Ask(this, permissions, requestCode);
	}
}

namespace Android.Content
{
	public class Context : Java.Lang.Object { }

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
		public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

		public Intent(Context packageContext, Type type) { Component = type; }
		public Intent(string action, Net.Uri uri = null) { Action = action; Data = uri; }
		public Type Component { get; }
		public string Action { get; }
		public Net.Uri Data { get; private set; }
		public Intent PutExtra(string name, object value) { Extras[name] = value; return this; }
		public string GetStringExtra(string name) => Extras.GetValueOrDefault(name) as string;
		public Intent SetData(Net.Uri data) { Data = data; return this; }
		public override string ToString() => string.Join(" ", new object[] { Component?.Name ?? Action, Data }.Concat(Extras.Select(e => e.Key + "=" + e.Value)).Where(s => s != null));
	}
}

namespace Android.Content.PM
{
	[Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
	public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object { }
}

namespace Android.Locations
{
	/// <summary>Placeholder: the app imports this namespace and uses none of its members.</summary>
	public static class LocationManager { }
}

namespace Android.Runtime
{
	/// <summary>Placeholder: the app imports this namespace and uses none of its members.</summary>
	public static class JNIEnv { }
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object { }

	public enum BuildVersionCodes { M = 23 }

	public static class Build
	{
		/// <summary>
		/// Always API level 23 here; Android reports the running device's level.
		/// </summary>
		public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.M; }
	}

	public static class Environment
	{
		public const string DirectoryPictures = "Pictures";
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? "sdcard");
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;
		Uri(string text) { this.text = text; }
		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
		/// <summary>
		/// EscapeDataString also escapes ! ' ( ) *, which Android's Uri.Encode leaves as they are.
		/// </summary>
		public static string Encode(string s) => System.Uri.EscapeDataString(s);
		public string Path => text.StartsWith("file://") ? text.Substring(7) : null;
		public override string ToString() => text;
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";
	}
}

namespace Android.Util
{
	public enum Base64Flags { Default = 0 }

	public static class Base64
	{
		public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str);
	}
}

namespace Android.Text
{
	public static class Html
	{
		/// <summary>
		/// Only turns &lt;br&gt; into a newline and drops other tags; unlike Android it decodes no
		/// entities such as &amp;amp; and keeps no styling.
		/// </summary>
		public static Java.Lang.String FromHtml(string source) =>
			new Java.Lang.String(System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(source, "<br\\s*/?>", "\n"), "<[^>]*>", ""));
	}
}

namespace Android.Text.Util
{
	public enum MatchOptions { All = 15 }
}

namespace Android.Graphics
{
	public struct Color
	{
		public int Argb;
		public static Color White => new Color { Argb = -1 };
		/// <summary>
		/// Reads only hex digits after the first character, adding full alpha when the string is
		/// seven characters long; Android also accepts colour names such as red.
		/// </summary>
		public static Color ParseColor(string colorString)
		{
			uint value = Convert.ToUInt32(colorString.Substring(1), 16);
			return new Color { Argb = (int)(colorString.Length == 7 ? value | 0xFF000000 : value) };
		}
		public static explicit operator int(Color color) => color.Argb;
	}

	public class Bitmap : Java.Lang.Object
	{
		public enum Config { Argb8888 }
		public enum CompressFormat { Jpeg }
		internal readonly SKBitmap Sk;
		internal Bitmap(SKBitmap sk) { Sk = sk; }
		public int Width => Sk.Width;
		public int Height => Sk.Height;
		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new SKBitmap(width, height));
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
			new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight), new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)));
		public bool Compress(CompressFormat format, int quality, Stream stream) => Sk.Encode(stream, SKEncodedImageFormat.Jpeg, quality);
	}

	public static class BitmapFactory
	{
		/// <summary>
		/// SKBitmap.Decode gives null for an unreadable file, so this returns a Bitmap whose Width
		/// throws, where Android's DecodeFile returns null.
		/// </summary>
		public static Bitmap DecodeFile(string pathName) => new Bitmap(SKBitmap.Decode(pathName));
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => new Bitmap(SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)));
	}

	public class Canvas : Java.Lang.Object
	{
		internal readonly SKCanvas Sk;
		public Canvas(Bitmap bitmap) { Sk = new SKCanvas(bitmap.Sk); }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public int Color { get; protected set; }
	}

	public class GradientDrawable : Drawable
	{
		public void SetColor(int argb) => Color = argb;
		public void SetCornerRadius(float radius) { }
		public void SetStroke(int width, Color color) { }
	}
}

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum WindowFeatures { NoTitle = 1 }
	public enum DrawingCacheQuality { High = 1048576 }

	public class View : Java.Lang.Object
	{
		public int Id { get; set; } = -1;
		public ViewStates Visibility { get; set; }
		public Graphics.Drawables.Drawable Background { get; private set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool Clickable { get; set; }
		public bool DrawingCacheEnabled { get; set; }
		public DrawingCacheQuality DrawingCacheQuality { get; set; }
		public bool SaveEnabled { get; set; }
		public virtual int Width => 0;
		public event EventHandler Click;

		public T FindViewById<T>(int id) where T : View => (T)Tree().FirstOrDefault(v => v.Id == id);
		public IEnumerable<View> Tree() => new[] { this }.Concat((this as ViewGroup)?.Children.SelectMany(c => c.Tree()) ?? Enumerable.Empty<View>());
		public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
		public void SetBackgroundDrawable(Graphics.Drawables.Drawable background) => Background = background;
		public void SetBackgroundColor(Color color)
		{
			var drawable = new Graphics.Drawables.GradientDrawable();
			drawable.SetColor(color.Argb);
			Background = drawable;
		}
		public void SetWillNotDraw(bool willNotDraw) { }
		public virtual void Draw(Canvas canvas) { }
	}

	public class ViewGroup : View
	{
		public List<View> Children = new List<View>();
	}

	public class LayoutInflater
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		readonly Context context;
		internal LayoutInflater(Context context) { this.context = context; }

		/// <summary>The app's Resource.Layout or Resource.Id constants, by name.</summary>
		public static Dictionary<string, int> Constants(object app, string kind) =>
			app.GetType().Assembly.GetTypes().First(t => t.Name == "Resource").GetNestedType(kind).GetFields().ToDictionary(f => f.Name, f => (int)f.GetValue(null));

		public View Inflate(int resource, ViewGroup root)
		{
			string name = Constants(context, "Layout").First(c => c.Value == resource).Key;
			return Make(XElement.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml")), Constants(context, "Id"));
		}

		static View Make(XElement element, Dictionary<string, int> ids)
		{
			string tag = element.Name.LocalName;
			// Tags found in neither Android.Widget nor Android.Webkit become a plain ViewGroup.
			Type type = typeof(View).Assembly.GetType("Android.Widget." + tag) ?? typeof(View).Assembly.GetType("Android.Webkit." + tag) ?? typeof(ViewGroup);
			var view = (View)Activator.CreateInstance(type);
			string id = (string)element.Attribute(android + "id");
			if (id != null)
			{
				id = id.Substring(id.IndexOf('/') + 1);
				view.Id = ids.TryGetValue(id, out int value) ? value : throw new InvalidOperationException("Resource.Id has no " + id);
			}
			if (view is TextView text) text.Text = (string)element.Attribute(android + "text");
			foreach (XElement child in element.Elements())
				((ViewGroup)view).Children.Add(Make(child, ids));
			return view;
		}
	}
}

namespace Android.Widget
{
	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast
	{
		string text;
		/// <summary>
		/// The duration is ignored, and Show adds the text to Phone.Toasts instead of displaying
		/// it.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
		public void Show() => Phone.Toasts.Add(text);
	}

	public class TextView : View
	{
		public string Text { get; set; }
		public Java.Lang.Object TextFormatted { get => new Java.Lang.String(Text); set => Text = value?.ToString(); }
		public Text.Util.MatchOptions AutoLinkMask { get; set; }
	}

	public class EditText : TextView { }
	public class Button : TextView { }

	public class ImageView : View
	{
		public Bitmap Bitmap { get; private set; }
		public void SetImageBitmap(Bitmap bm) => Bitmap = bm;
	}

	public class ImageButton : ImageView { }

	public abstract class BaseAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public class AdapterView : ViewGroup
	{
		public class ItemClickEventArgs : EventArgs { public int Position; }
	}

	/// <summary>Setting the adapter asks for every row, handing back the row made before for that position.</summary>
	public class ListView : AdapterView
	{
		BaseAdapter adapter;
		public event EventHandler<ItemClickEventArgs> ItemClick;
		public BaseAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter = value;
				List<View> old = Children;
				// Android makes rows only as they come into view; here all are made at once, on
				// each assignment.
				Children = Enumerable.Range(0, value.Count).Select(i => value.GetView(i, i < old.Count ? old[i] : null, this)).ToList();
			}
		}
		public void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position });
	}
}

namespace Android.Webkit
{
	[AttributeUsage(AttributeTargets.Method)]
	public class JavascriptInterfaceAttribute : Attribute { }

	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public enum CacheModes { NoCache = 2 }

	public class WebSettings
	{
		public enum RenderPriority { High = 1 }
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public CacheModes CacheMode { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool AllowContentAccess { get; set; }
		public bool AllowFileAccess { get; set; }
		public bool AllowFileAccessFromFileURLs { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool UseWideViewPort { get; set; }
		public void SetRenderPriority(RenderPriority priority) { }
		public void SetSupportMultipleWindows(bool support) { }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
	}

	public class WebChromeClient : Java.Lang.Object { }

	/// <summary>Runs no page: keeps the URL, the scripts and the interfaces it is given.</summary>
	public class WebView : View
	{
		public readonly WebSettings Settings = new WebSettings();
		public readonly List<string> Scripts = new List<string>();
		public readonly Dictionary<string, object> Interfaces = new Dictionary<string, object>();
		public string Url { get; private set; }
		/// <summary>
		/// Scale, content height and width are fixed here rather than those of a rendered page.
		/// </summary>
		public float Scale => 1;
		public int ContentHeight => 1920;
		public override int Width => 1080;
		public void SetWebChromeClient(WebChromeClient client) { }
		public void SetWebViewClient(WebViewClient client) { }
		public void AddJavascriptInterface(Java.Lang.Object obj, string name) => Interfaces[name] = obj;
		public void LoadUrl(string url) => Url = url;
		/// <summary>
		/// The script never runs and resultCallback is never called; Android runs it in the page
		/// and passes its result to the callback.
		/// </summary>
		public void EvaluateJavascript(string script, IValueCallback resultCallback) => Scripts.Add(script);
		public override void Draw(Canvas canvas) => canvas.Sk.Clear(SKColors.White);
	}
}

namespace Android.Media
{
	public enum AudioSource { Mic = 1 }
	public enum OutputFormat { Mpeg4 = 2 }
	public enum AudioEncoder { Aac = 3 }

	/// <summary>The microphone: Start creates the output file, empty.</summary>
	public class MediaRecorder : Java.Lang.Object
	{
		string path;
		public void SetAudioSource(AudioSource source) { }
		public void SetOutputFormat(OutputFormat format) { }
		public void SetAudioEncoder(AudioEncoder encoder) { }
		public void SetOutputFile(string path) => this.path = path;
		public void Prepare() { }
		public void Start() => File.Create(path).Dispose();
		public void Stop() { }
		public void Reset() => path = null;
		public void Release() { }
	}

	public class MediaPlayer : Java.Lang.Object
	{
		public bool IsPlaying { get; private set; }
		public void SetDataSource(string path)
		{
			if (!File.Exists(path)) throw new Java.IO.IOException("setDataSource failed: " + path);
		}
		public void Prepare() { }
		/// <summary>
		/// IsPlaying stays true until Pause or Stop; on Android it turns false when playback
		/// completes.
		/// </summary>
		public void Start() => IsPlaying = true;
		public void Pause() => IsPlaying = false;
		public void Stop() => IsPlaying = false;
		public void Release() { }
	}
}
