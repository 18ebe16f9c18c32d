/*
 * Tests that start the app the way the device does, with launch extras, and then act as the user
 * and the page through the static Phone calls: clicks, typing, list taps, calls on the page's
 * CSharp bridge, camera, permission and meter answers. Assertions read what Phone recorded (sent
 * intents, broadcasts, permission requests), the scripts the page was handed, the views on screen
 * and the events stored on disk. Phone keeps its stack and lists in static fields, so tests cannot
 * run in parallel, and every launch must clear those lists first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jalravex.Tests
{
	/// <summary>Each test starts the app as the device does, on a fresh copy of the sample storage.</summary>
	public class AppTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own temporary directory,
		/// and Dispose deletes it.
		/// </summary>
		readonly string storage = Directory.CreateTempSubdirectory().FullName;
		MainActivity main;

		public AppTests()
		{
			// The sample files are copied into the temporary directory, so a test that writes
			// events never changes the samples that the next test starts from.
			Directory.CreateDirectory(System.IO.Path.Combine(storage, "garneVex"));
			foreach (string file in Directory.GetFiles(System.IO.Path.Combine(AppContext.BaseDirectory, "sdcard", "garneVex")))
				File.Copy(file, System.IO.Path.Combine(storage, "garneVex", System.IO.Path.GetFileName(file)));
			// Set before Launch, because the launch already reads events, and the storage it uses
			// must already be the copy.
			Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", storage);
			Launch("true");
		}

		public void Dispose() => Directory.Delete(storage, true);

		/// <summary>
		/// A second Launch within a test replaces the activity stack, for example to switch to
		/// offline mode or to use a name with an apostrophe.
		/// </summary>
		void Launch(string modeonline, string nom = "Dupont")
		{
			// These lists are static and live for the whole run; without clearing them, one test's
			// intents and permission requests would show up in the next test.
			new[] { Phone.Toasts, Phone.Sent, Phone.Broadcasts, Phone.Permissions }.ToList().ForEach(l => l.Clear());
			main = (MainActivity)Phone.Launch(typeof(MainActivity).Assembly, new Dictionary<string, string> {
				["nom"] = nom, ["prenom"] = "Jean", ["idstaff"] = "3", ["idowner"] = "7", ["modeonline"] = modeonline, ["serverurl"] = "http://127.0.0.1:8080/" });
		}

		/// <summary>
		/// Polls up to 100 times, 50 ms apart, which is about 5 seconds, for work done off the test
		/// thread. It then checks once more, so a timeout fails as an assertion.
		/// </summary>
		static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
			Assert.True(condition());
		}

		/// <summary>
		/// Reads the text of a child view of the list's row at that position, looked up by resource
		/// id.
		/// </summary>
		static string Row(int position, int id) => ((ListView)Phone.View("lstevents")).Children[position].FindViewById<TextView>(id).Text;
		static List<string> Scripts => Phone.Page.Scripts;

		/// <summary>
		/// The page's openevent call starts the task screen, and this returns it. The cast fails if
		/// a different activity ends up on top.
		/// </summary>
		VoirLesTaches Open(string id)
		{
			Phone.Js("openevent", id);
			return (VoirLesTaches)Phone.Top;
		}

		/// <summary>
		/// Writes a blank image of the given size as a quality-80 JPEG and returns the same path,
		/// so the call can be passed on directly.
		/// </summary>
		static string Jpeg(int width, int height, string path)
		{
			using (var f = File.Create(path)) Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888).Compress(Bitmap.CompressFormat.Jpeg, 80, f);
			return path;
		}

		[Fact]
		public void Start_ListsEventsInTimeOrder_AndHandsThemToThePageOnceLoaded()
		{
			// Rows are in start-time order: the earlier event is row 0, whatever order the files
			// are in.
			Assert.Equal(new[] { "09:30 - 11:00", "14:00 - 15:30" }, new[] { Row(0, Resource.Id.timeevent), Row(1, Resource.Id.timeevent) });
			Assert.Equal("Boulangerie Martin", Row(0, Resource.Id.text1));
			View row = ((ListView)Phone.View("lstevents")).Children[0];
			Assert.Equal(unchecked((int)0xFF2E7D32), row.Background.Color);
			Assert.Equal(ViewStates.Visible, row.FindViewById<Button>(Resource.Id.localisation).Visibility);
			Assert.Equal(ViewStates.Invisible, ((ListView)Phone.View("lstevents")).Children[1].FindViewById<Button>(Resource.Id.localisation).Visibility);
			// Nothing reaches the page before it reports that it has loaded.
			Assert.Empty(Scripts);

			Phone.Js("documentloaded");
			// Scripts arrive off the test thread, so the test waits for them: one clearevents,
			// then one addevent for each of the two events.
			WaitFor(() => Scripts.Count == 3);
			Assert.Equal("clearevents()", Scripts[0]);
			Assert.StartsWith("addevent('1042','Boulangerie Martin','Entretien chaudi", Scripts[1]);
			Assert.EndsWith("'12 rue des Lilas, Lyon','0472000000','0612345678')", Scripts[1]);
			Assert.StartsWith("addevent('1043'", Scripts[2]);
		}

		[Fact]
		public void MapAndPhone_OpenOneIntentPerTap_EvenOnARecycledRow()
		{
			Phone.Js("opencarte", "1 place Bellecour");
			Phone.Js("opentelephone", "0612345678");
			// The address is percent-encoded in the geo URI: a space becomes %20.
			Assert.Equal(new[] { "android.intent.action.VIEW geo:0,0?q=1%20place%20Bellecour", "android.intent.action.DIAL tel:0612345678" }, Phone.Sent);

			Phone.Sent.Clear();
			// Rebuilding the rows and then tapping row 0's location button must send one intent,
			// not one for each time the rows were built. The comma becomes %2C.
			main.ShowEvents();
			Phone.Click("localisation");
			Assert.Equal(new[] { "android.intent.action.VIEW geo:0,0?q=12%20rue%20des%20Lilas%2C%20Lyon" }, Phone.Sent);
		}

		[Fact]
		public void Reschedule_StoresNewTimesAsNotSynchronised()
		{
			// The DateTime has no kind, so the milliseconds come from local time, and the stored
			// strings are expected in the same local time.
			Phone.Js("savestartevent", new DateTimeOffset(new DateTime(2026, 12, 14, 16, 0, 0)).ToUnixTimeMilliseconds().ToString());
			Phone.Js("saveendevent", new DateTimeOffset(new DateTime(2026, 12, 14, 17, 15, 0)).ToUnixTimeMilliseconds().ToString());
			Phone.Js("saveevent", "1042");

			eventgarnevex evt = StockageLocal.StockReadEvent("1042");
			Assert.Equal(("2026-12-14 16:00:00", "2026-12-14 17:15:00", false), (evt.datestart, evt.dateend, evt.isSynchronised));
			Assert.False(File.Exists(System.IO.Path.Combine(storage, "garneVex", "1042.sdat")));
			// After rescheduling, the other event sorts first, and the moved event is row 1 with
			// its new times.
			Assert.Equal("Mairie de Bron", Row(0, Resource.Id.text1));
			Assert.Equal("16:00 - 17:15", Row(1, Resource.Id.timeevent));
		}

		[Fact]
		public void OpenEvent_HandsTaskDescriptionAndActionsToThePage_WithOfflinePaths()
		{
			Launch("false");
			VoirLesTaches task = Open("1042");
			Assert.Equal(("1042", "3", "7", "Dupont", false), (task.m_idEvent, task.m_idStaff, task.m_idOwner, task.m_nom, task.m_mode_online));

			Phone.Js("documentloaded");
			// The task URL is the serverurl extra followed by server/tasks?idevent= and the event
			// id.
			Assert.Equal("poptask('Voir les t\u00e2ches', \"http://127.0.0.1:8080/server/tasks?idevent=1042\")", Scripts[0]);
			Assert.StartsWith("fromcsharp(\"Description\", \"Contr", Scripts[1]);
			Assert.Contains("src=\\u0027" + App._dir.AbsolutePath + "/Photo_1042.jpg", Scripts[2]);
		}

		[Fact]
		public void WrittenNote_AsksThePage_ThenAddsTheText()
		{
			VoirLesTaches task = Open("1043");
			Phone.Click("textebtn");
			// The button's background takes this colour while the app waits for the page's answer.
			Assert.Equal(unchecked((int)0xFF44FF44), Phone.View("textebtn").Background.Color);
			WaitFor(() => Scripts.Contains("recordtexte()"));

			Phone.Js("onValideTexte", "Salle 3 ouverte");
			Assert.EndsWith(", \"Salle 3 ouverte\")", Scripts.Last());
			Assert.EndsWith(">Salle 3 ouverte</div>", task.m_evt.actionrealise.Last());

			Phone.Js("onValideTexte", "Porte \"B\"\nferm\u00e9e");
			Assert.EndsWith(", \"Porte \\u0022B\\u0022\\u000aferm\u00e9e\")", Scripts.Last());
		}

		[Fact]
		public void Photo_IsShrunkWithThumbnail_AndACancelledCameraAddsNothing()
		{
			// The apostrophe in the name checks that the author line is escaped inside the script.
			Launch("true", "N'Diaye");
			VoirLesTaches task = Open("1042");
			Phone.Click("photobtn");
			WaitFor(() => Phone.Sent.Any(s => s.StartsWith("android.media.action.IMAGE_CAPTURE output=file://" + App._dir.AbsolutePath)));
			Phone.Camera(Jpeg(2400, 1600, System.IO.Path.Combine(storage, "big.jpg")));

			Bitmap photo = BitmapFactory.DecodeFile(App._file.AbsolutePath), thumb = BitmapFactory.DecodeFile(App._fileThumbail.AbsolutePath);
			// Worked sizes: 2400x1600 is scaled by 0.8 to 1920x1280, and the thumbnail is 256 wide
			// with 1600*256/2400 = 170.67, cut to 170; both keep the 3:2 shape.
			Assert.Equal((1920, 1280, 256, 170), (photo.Width, photo.Height, thumb.Width, thumb.Height));
			Assert.Equal("android.intent.action.MEDIA_SCANNER_SCAN_FILE file://" + App._file.AbsolutePath, Phone.Broadcasts.Single());
			// Event 1042 starts with one stored action, so the photo makes it two.
			Assert.Equal(2, task.m_evt.actionrealise.Count);
			Assert.Contains(App._fileThumbail.AbsolutePath, task.m_evt.actionrealise[1]);
			Assert.Contains("Par N\\u0027Diaye Jean', \"", Scripts.Last());

			Phone.Sent.Clear();
			Phone.Click("photobtn");
			WaitFor(() => Phone.Sent.Count == 1);
			// While the camera is waiting, Back cancels it instead of closing the task screen.
			// This leaves the action count at 2 and the same activity on top.
			Phone.Back();
			Assert.Equal(2, task.m_evt.actionrealise.Count);
			Assert.Same(task, Phone.Top);
		}

		[Fact]
		public void Caption_GoesUnderTheImage_AndASecondOneReplacesIt()
		{
			VoirLesTaches task = Open("1042");
			string title = "Prise photo du 10/12/2026 15:02:11<br>Par Dupont Jean";
			// Both captions use the same title, and the assertions look only at the first stored
			// action, where the caption goes under the 256-pixel image.
			Phone.Js("onValideLegende", title, "Chaudi\u00e8re");
			Assert.Contains("style='width:256px !important;' /><div class='row cllegend'>Chaudi\u00e8re</div></div>", task.m_evt.actionrealise[0]);
			Phone.Js("onValideLegende", title, "Br\u00fbleur");
			Assert.Contains("<div class='row cllegend'>Br\u00fbleur</div></div>", task.m_evt.actionrealise[0]);
			Assert.DoesNotContain("Chaudi\u00e8re", task.m_evt.actionrealise[0]);
		}

		[Fact]
		public void Drawing_IsSavedAsANewPhoto()
		{
			Launch("true", "N'Diaye");
			VoirLesTaches task = Open("1042");
			// A 300x200 drawing is sent as a data URL. It is kept at width 300, since it is
			// smaller than the 1920 that the camera photo above was reduced to.
			Phone.Js("savedataurl", "data:image/jpeg;base64," + Convert.ToBase64String(File.ReadAllBytes(Jpeg(300, 200, System.IO.Path.Combine(storage, "d.jpg")))));
			Assert.Equal(300, BitmapFactory.DecodeFile(App._file.AbsolutePath).Width);
			Assert.True(File.Exists(App._fileThumbail.AbsolutePath));
			Assert.StartsWith("Dessin sur photo du ", task.m_evt.actionrealise.Last());
			Assert.StartsWith("fromcsharp('Dessin sur photo du ", Scripts.Last());
			Assert.Contains("Par N\\u0027Diaye Jean', \"", Scripts.Last());
		}

		[Fact]
		public void Audio_RecordsUntilTheSecondTap_ThenPlays()
		{
			Launch("true", "N'Diaye");
			VoirLesTaches task = Open("1042");
			Phone.Click("recordbtn");
			// The first tap starts recording: the photo button is hidden, and the label becomes a
			// timer with four leading spaces.
			Assert.Equal((ViewStates.Invisible, "    00:00:00"), (Phone.View("photobtn").Visibility, ((TextView)Phone.View("tvlogo")).Text));
			Assert.Equal(unchecked((int)0xFF44FF44), Phone.View("recordbtn").Background.Color);
			// The test waits up to about 5 seconds for the timer to reach one second.
			WaitFor(() => ((TextView)Phone.View("tvlogo")).Text == "    00:00:01");

			Phone.Click("recordbtn");
			Assert.Equal((ViewStates.Visible, "garneVex"), (Phone.View("photobtn").Visibility, ((TextView)Phone.View("tvlogo")).Text));
			Assert.Contains("title='" + App._fileAudio.AbsolutePath + "'", task.m_evt.actionrealise.Last());
			Assert.Contains("Par N\\u0027Diaye Jean', \"", Scripts.Last());

			Phone.Js("playaudio", App._fileAudio.AbsolutePath);
			Assert.True(task._player.IsPlaying);
			Phone.Js("pauseaudio");
			Assert.False(task._player.IsPlaying);
			// A second pause followed by stop must still leave the player stopped.
			Phone.Js("pauseaudio");
			Phone.Js("stopaudio");
			Assert.False(task._player.IsPlaying);
		}

		[Fact]
		public void Meter_ReadingsReachThePage()
		{
			Open("1042");
			Phone.Js("connecttodevice");
			// Both location permissions are requested when connecting.
			Assert.Equal(new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" }, Phone.Permissions);
			// The pauses give background work time to run, so the later absence check cannot pass
			// just because a reading had not been handled yet. Readings sent before the dialog is
			// answered, and after a refusal, must never reach the page.
			Thread.Sleep(300);
			Phone.Ble("20.0\r\n");
			Phone.Permit(false);
			Thread.Sleep(300);
			Phone.Ble("20.5\r\n");
			Assert.DoesNotContain(Scripts, s => s.StartsWith("fromcsharptelemesure"));

			Phone.Js("connecttodevice");
			Phone.Permit(true);
			// A reading is sent on each poll, so a reading that arrives before the app is
			// listening cannot fail the test.
			WaitFor(() => { Phone.Ble("21.5\r\n"); return Scripts.Contains("fromcsharptelemesure('21.5')"); });
		}

		[Fact]
		public void Screenshot_WritesAJpegOfThePage()
		{
			Open("1042");
			Phone.Js("saveblob", "");
			Bitmap shot = BitmapFactory.DecodeFile(App._file.AbsolutePath);
			// The screenshot has the page's size, 1080x1920, and is written under App._dir.
			Assert.Equal((1080, 1920), (shot.Width, shot.Height));
			Assert.StartsWith(App._dir.AbsolutePath, App._file.AbsolutePath);
		}

		[Fact]
		public void SaveAndFinished_StoresNewActions_FinishedDoesNot()
		{
			Open("1042");
			Phone.Js("onValideTexte", "Fait");
			Phone.Js("saveandfinished");
			Assert.Same(main, Phone.Top);
			eventgarnevex evt = StockageLocal.StockReadEvent("1042");
			// The added text gives two actions, and the event is stored as not synchronised.
			Assert.Equal((2, false), (evt.actionrealise.Count, evt.isSynchronised));
			Assert.False(File.Exists(System.IO.Path.Combine(storage, "garneVex", "1042.sdat")));

			Open("1043");
			Phone.Js("onValideTexte", "Pas fait");
			// finished leaves without storing, so event 1043 keeps its single stored action.
			Phone.Js("finished");
			Assert.Same(main, Phone.Top);
			Assert.Single(StockageLocal.StockReadEvent("1043").actionrealise);
		}

		[Fact]
		public void Validation_ReturnsTheCommentThatTheMainScreenAppends()
		{
			// Tapping row 0 opens the validation screen for that event.
			Phone.Item(0);
			Assert.IsType<VoirLesTachesV1>(Phone.Top);
			Assert.EndsWith(" par Dupont Jean", ((TextView)Phone.View("date")).Text);
			Assert.Equal(("Client: Boulangerie Martin", "Objet: Entretien chaudi\u00e8re"), (((TextView)Phone.View("client")).Text, ((TextView)Phone.View("objet")).Text));
			Phone.Click("btnaudio");
			Assert.StartsWith("Enregistrement audio le ", ((TextView)Phone.View("description")).Text);
			Assert.Equal(unchecked((int)0xFF44FF44), Phone.View("btnaudio").Background.Color);
			// The audio button's colour is cleared when the recording ends by itself, with no
			// second tap.
			WaitFor(() => Phone.View("btnaudio").Background == null);

			Phone.Type("commentaireevenement", "Fini\nRAS");
			Phone.Click("btnsaveandfinished");
			Assert.Same(main, Phone.Top);
			eventgarnevex evt = StockageLocal.StockReadEvent("1042");
			// The typed newline becomes <br>, so the comment is added after the "Réalisé le … par"
			// line.
			Assert.EndsWith(" par Dupont Jean <br>Fini<br>RAS", evt.description);
			Assert.StartsWith("Contr\u00f4le annuel de la chaudi\u00e8re.<br>V\u00e9rifier le br\u00fbleur. <br>R\u00e9alis\u00e9 le ", evt.description);
			Assert.False(evt.isSynchronised);
			// The main list shows the new description right away.
			Assert.Equal(evt.description, Row(0, Resource.Id.description));
		}

		/// <summary>
		/// Exposes the protected GetWebRequest, so the timeouts the client sets can be read.
		/// </summary>
		class Probe : myWebClient
		{
			public WebRequest Request(Uri uri) => GetWebRequest(uri);
		}

		[Fact]
		public void Storage_RoundTripsEveryField_AndFallsBackOnErrors()
		{
			// The symbols and markup in the actions check that the encoding survives a round trip.
			var evt = new eventgarnevex { stId = "9", titre = "T", descriptionprojet = "P", description = "D<br>x", location = "L", datestart = "2026-01-02 03:04:05",
				dateend = "2026-01-02 06:07:08", telfixe = "01", telmob = "06", couleur = "0xFF000000", TaskUrl = "U", isSynchronised = true,
				actionrealise = new List<string> { "a$\u00a3\u20ac<b>1</b>", "b$\u00a3\u20ac2" } };
			StockageLocal.StockWriteEvent(evt);
			evt.isSynchronised = false;
			StockageLocal.StockWriteEvent(evt);
			// Writing the same id twice leaves one file matching 9.*, the .dat file, and no other
			// file.
			Assert.Equal(new[] { "9.dat" }, Directory.GetFiles(App._dirsettings.Path, "9.*").Select(System.IO.Path.GetFileName));
			eventgarnevex read = StockageLocal.StockReadEvent("9");
			Assert.Equal(new object[] { "9", "T", "P", "D<br>x", "L", "2026-01-02 03:04:05", "2026-01-02 06:07:08", "01", "06", "0xFF000000", "U", false },
				new object[] { read.stId, read.titre, read.descriptionprojet, read.description, read.location, read.datestart, read.dateend, read.telfixe, read.telmob, read.couleur, read.TaskUrl, read.isSynchronised });
			Assert.Equal(evt.actionrealise, read.actionrealise);

			// An id with no file gives an object with empty (null) fields, not an exception.
			eventgarnevex missing = StockageLocal.StockReadEvent("404");
			Assert.True(missing.titre == null && missing.actionrealise == null && missing.datestart == null);
			// Decrypting with a different password must throw and not return text.
			Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => clChaine.passwordDecrypt(clChaine.passwordEncrypt("x", "a"), "b"));

			eventgarnevex plain = StockageLocal.Serialise("5", "evt.isSynchronisedFalseevt.datemodification1evt.titreTevt._descriptionprojetPevt.descriptionDevt.actionrealiseAVoir les t\u00e2ches: z");
			// The expected single action "A" shows that the text after the tasks label is not kept
			// as a second action.
			Assert.Equal(("T", "P", "D", false, "A"), (plain.titre, plain.descriptionprojet, plain.description, plain.isSynchronised, plain.actionrealise.Single()));

			StockageLocal.StockBitmap(Bitmap.CreateBitmap(10, 10, Bitmap.Config.Argb8888), "5");
			// A signature is stored as signature_<id>.jpg under App._dir, at its full size.
			Assert.Equal(10, BitmapFactory.DecodeFile(System.IO.Path.Combine(App._dir.Path, "signature_5.jpg")).Width);
			Assert.Equal("\u00e9t\u00e9 <br> 2026", StockageLocal.gunzipchaine(StockageLocal.gzipchaine("\u00e9t\u00e9 <br> 2026")));
			var request = (HttpWebRequest)new Probe { Timeout = 1234 }.Request(new Uri("http://localhost/"));
			// The one Timeout value is applied both to the connection timeout and to the
			// read/write timeout.
			Assert.Equal((1234, 1234), (request.Timeout, request.ReadWriteTimeout));
		}
	}
}
