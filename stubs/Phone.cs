// The phone's side of the stand-in: the activity stack, the UI lock, what is sent to other apps,
// the permission dialog, the camera and the Bluetooth meter. The device (stubs/Device) and the
// tests drive the app through these calls, as a user and the page would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Robotics.Mobile.Core.Bluetooth.LE;

namespace Stubs
{
	public static class Phone
	{
		/// <summary>Stands for the UI thread: taken by RunOnUiThread and by every call below.</summary>
		public static readonly object Ui = new object();
		public static readonly List<Activity> Stack = new List<Activity>();
		public static readonly List<string> Toasts = new List<string>(), Sent = new List<string>(), Broadcasts = new List<string>(), Permissions = new List<string>();
		public static readonly Device Meter = new Device { Services = { new Service { Uuid = "0000ffb0-0000-1000-8000-00805f9b34fb", Characteristics = { new Characteristic { Uuid = "0000ffb2-0000-1000-8000-00805f9b34fb" } } } } };
		static Intent camera;
		static Activity cameraCaller;
		static int cameraCode;
		static Action<bool> permissionDialog;

		public static Activity Top => Stack.LastOrDefault();

		/// <summary>Starts the activity of the app's assembly marked MainLauncher, with those launch extras.</summary>
		public static Activity Launch(Assembly app, IDictionary<string, string> extras)
		{
			lock (Ui)
			{
				Stack.Clear();
				Type main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				var intent = new Intent(null, main);
				foreach (var extra in extras) intent.PutExtra(extra.Key, extra.Value);
				Start(intent, null, -1);
				return Top;
			}
		}

		internal static void Start(Intent intent, Activity caller, int requestCode)
		{
			lock (Ui)
			{
				if (intent.Component == null)
				{
					if (intent.Action == Android.Provider.MediaStore.ActionImageCapture)
					{
						camera = intent;
						cameraCaller = caller;
						cameraCode = requestCode;
					}
					Sent.Add(intent.ToString());
					return;
				}
				var activity = (Activity)Activator.CreateInstance(intent.Component);
				activity.Intent = intent;
				activity.Caller = caller;
				activity.RequestCode = requestCode;
				Stack.Add(activity);
				activity.Create();
			}
		}

		internal static void Finish(Activity activity)
		{
			lock (Ui)
			{
				if (!Stack.Remove(activity)) return;
				if (activity.RequestCode >= 0)
					activity.Caller.Deliver(activity.RequestCode, activity.ResultCode, activity.ResultData);
			}
		}

		/// <summary>The first view of the top activity with that id, list rows included.</summary>
		public static View View(string id)
		{
			int value = LayoutInflater.Constants(Top, "Id").TryGetValue(id, out int v) ? v : throw new ArgumentException("no id " + id);
			return Top.ContentView.FindViewById<View>(value) ?? throw new ArgumentException("no view " + id + " on " + Top.GetType().Name);
		}

		public static void Click(string id) { lock (Ui) View(id).PerformClick(); }
		public static void Type(string id, string text) { lock (Ui) ((TextView)View(id)).Text = text; }
		public static void Item(int position) { lock (Ui) Top.ContentView.Tree().OfType<ListView>().First(l => l.Adapter != null).PerformItemClick(position); }
		public static void Ble(string value) { lock (Ui) Meter.Services[0].Characteristics[0].Send(value); }
		public static WebView Page => Top.ContentView.Tree().OfType<WebView>().First();

		/// <summary>Calls a [JavascriptInterface] method of the page's "CSharp" object, as the page's script would (off the UI thread).</summary>
		public static object Js(string method, params string[] args)
		{
			object bridge = Page.Interfaces["CSharp"];
			MethodInfo m = bridge.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.IsDefined(typeof(JavascriptInterfaceAttribute)) && x.GetParameters().Length == args.Length)
				?? throw new ArgumentException("the page's CSharp object has no " + method + " taking " + args.Length + " arguments");
			try
			{
				return m.Invoke(bridge, m.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray());
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		internal static void Ask(Activity activity, string[] permissions, int requestCode)
		{
			Permissions.AddRange(permissions);
			permissionDialog = granted => activity.OnRequestPermissionsResult(requestCode, permissions,
				permissions.Select(_ => granted ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray());
		}

		/// <summary>The user answers the permission dialog that the app opened last.</summary>
		public static void Permit(bool granted) { lock (Ui) permissionDialog(granted); }

		/// <summary>The camera app answers: copies the JPEG to the intent's output and returns Ok.</summary>
		public static void Camera(string jpeg)
		{
			lock (Ui)
			{
				var output = (Android.Net.Uri)camera.Extras[Android.Provider.MediaStore.ExtraOutput];
				File.Copy(jpeg, output.Path, true);
				Answer(Result.Ok);
			}
		}

		/// <summary>Cancels the camera where it waits, else leaves the top activity.</summary>
		public static void Back()
		{
			lock (Ui)
			{
				if (camera != null) Answer(Result.Canceled);
				else Top.Finish();
			}
		}

		static void Answer(Result result)
		{
			Intent intent = camera;
			camera = null;
			cameraCaller.Deliver(cameraCode, result, result == Result.Ok ? intent : null);
		}
	}
}
