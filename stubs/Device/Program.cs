// The phone: starts the app's launcher activity with the launch extras given as key=value,
// takes one command a line and prints the screen after each (see README.md).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Stubs;

var extras = args.Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
Phone.Launch(typeof(jalravex.MainActivity).Assembly, extras);
Print();
string line;
while ((line = Console.ReadLine()) != null)
{
	string[] w = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
	if (w.Length == 0) continue;
	try
	{
		switch (w[0])
		{
			case "click": Phone.Click(w[1]); break;
			case "type": Phone.Type(w[1], string.Join(" ", w.Skip(2))); break;
			case "item": Phone.Item(int.Parse(w[1])); break;
			case "js": Phone.Js(w[1], w.Skip(2).ToArray()); break;
			case "camera": Phone.Camera(w[1]); break;
			case "back": Phone.Back(); break;
			case "ble": Phone.Ble(w[1]); break;
			case "allow": Phone.Permit(true); break;
			case "deny": Phone.Permit(false); break;
			case "wait": Thread.Sleep(int.Parse(w[1])); break;
			case "quit": Environment.Exit(0); break;
			default: Console.WriteLine("unknown command: " + w[0]); break;
		}
	}
	catch (Exception e)
	{
		Console.WriteLine("error: " + e.Message);
	}
	Print();
}
Environment.Exit(0);

static void Print()
{
	lock (Phone.Ui)
	{
		if (Phone.Top == null)
		{
			Console.WriteLine("== no activity: the app has ended ==");
			return;
		}
		var names = LayoutInflater.Constants(Phone.Top, "Id").ToDictionary(c => c.Value, c => c.Key);
		Console.WriteLine("== " + Phone.Top.GetType().Name + " ==");
		Show(Phone.Top.ContentView, "  ", names);
		foreach (var (label, list) in new[] { ("toast", Phone.Toasts), ("sent to another app", Phone.Sent), ("broadcast", Phone.Broadcasts), ("permission asked", Phone.Permissions) })
		{
			list.ForEach(s => Console.WriteLine(label + ": " + s));
			list.Clear();
		}
		Console.WriteLine();
	}
}

static void Show(View view, string indent, System.Collections.Generic.Dictionary<int, string> names)
{
	if (view.Id != -1)
	{
		string text = view is TextView t ? " \"" + t.Text?.Replace("\n", "\\n").Replace("\r", "\\r") + "\"" : "";
		Console.WriteLine(indent + view.GetType().Name + " " + names[view.Id] + text + " " + view.Visibility + Colour(view));
	}
	if (view is WebView web)
	{
		Console.WriteLine(indent + "  url: " + web.Url);
		web.Scripts.ForEach(s => Console.WriteLine(indent + "  script: " + s));
		web.Scripts.Clear();
	}
	else if (view is ListView list)
		for (int i = 0; i < list.Children.Count; i++)
		{
			Console.WriteLine(indent + "  row " + i + ":" + Colour(list.Children[i]));
			Show(list.Children[i], indent + "    ", names);
		}
	else if (view is ViewGroup group)
		group.Children.ForEach(c => Show(c, indent, names));
}

static string Colour(View view) => view.Background == null ? "" : " colour #" + view.Background.Color.ToString("X8");
