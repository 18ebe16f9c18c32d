/*
 * Stores events, signature images and compressed strings on the device's external storage. An
 * event is flattened into one string in which each value follows a fixed marker such as
 * "evt.telmob". That string is encrypted with clChaine.passwordEncrypt and written to a file named
 * after the event id. StockReadEvent decrypts such a file and cuts each field out between its
 * marker and the next one written, so the writer and the reader must keep the same marker order.
 * The two CreateDirectory methods set App._dir and App._dirsettings, which every path here is
 * built from, so they must run before any read or write.
 */
using System;
using System.IO;
using System.Net;

namespace jalravex
{
	public class StockageLocal
	{
		public StockageLocal ()
		{
		}

		/// <summary>
		/// Writes the bitmap as a JPEG at quality 80 to signature_&lt;id&gt;.jpg under App._dir.
		/// Any failure, including an unset App._dir, is only printed to the console.
		/// </summary>
		public static void StockBitmap(Android.Graphics.Bitmap bitmap, string stidevents)
		{
			try
			{
				string strfile = App._dir.ToString() + "/" + "signature_" + stidevents + ".jpg";
				// FileMode.CreateNew throws when the file exists, so any earlier signature for the
				// same event is deleted first.
				if (File.Exists(strfile)) 
				{
					File.Delete(strfile);
				}
				using (var f = new System.IO.FileStream(strfile, System.IO.FileMode.CreateNew))
				{
					bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 80, f);
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine (ex.Message);
			}
		}

		/// <summary>
		/// Saves an event under App._dirsettings with an extension that records its sync state. A
		/// synchronised event goes to &lt;stId&gt;.sdat and its .dat is removed; any other event
		/// goes to &lt;stId&gt;.dat and its .sdat is removed. After a successful write only one of
		/// the two files is left. Errors are printed, not thrown.
		/// </summary>
		public static void StockWriteEvent(eventgarnevex evt)
		{
				try
				{
				string strfile = App._dirsettings.ToString() + "/" + evt.stId+".dat";
				if(evt.isSynchronised)
				{
					try{ 
						if(File.Exists(strfile)) File.Delete(strfile); }
					catch(Exception) {}
					strfile = App._dirsettings.ToString() + "/" + evt.stId+".sdat";

				}
				else
				{
					string strfiles = App._dirsettings.ToString() + "/" + evt.stId+".sdat";
					try{ 
						if(File.Exists(strfiles)) File.Delete(strfiles); }
					catch(Exception) {}

				}

				// Values follow their markers with nothing between them: telfixe "0102" and telmob
				// "0607" give "evt.telfixe0102evt.telmob0607evt.couleur...". StockReadEvent ends
				// each field at the next marker in this order, so a value containing marker text,
				// or a change of order, alters what is read back.
				string stevent = "evt.telfixe" + evt.telfixe + "evt.telmob" + evt.telmob + "evt.couleur" + evt.couleur + "evt.location" + evt.location+"evt.datestart" + evt.datestart;
				// datemodification is always the time of writing in UTC, not the value held in
				// evt.
				stevent += "evt.dateend" + evt.dateend + "evt.taskurl" + evt.TaskUrl + "evt.isSynchronised" + evt.isSynchronised.ToString() + "evt.datemodification" + DateTime.UtcNow+"evt.stId"+evt.stId;
				stevent+= "evt.titre"+evt.titre+"evt._descriptionprojet"+evt.descriptionprojet+"evt.description"+evt.description;
				// Each action gets its own "evt.actionrealise" prefix, and the reader keeps every
				// piece after the first. A null actionrealise list throws here, and then nothing
				// is written.
				foreach(string strrealise in evt.actionrealise) 
				{
					stevent+= "evt.actionrealise"+strrealise;
				}
				string stata = clChaine.passwordEncrypt(stevent,"<encryption-passphrase>");
				using(StreamWriter fichier = new StreamWriter(strfile,false))
				{
					fichier.Write(stata);
					fichier.Close();
				}
				}
				catch(Exception ex)
				{
					Console.WriteLine (ex.Message);
				}
		}

		/// <summary>
		/// Loads an event saved by StockWriteEvent, trying the .sdat file first and then .dat. The
		/// result is never null: when no file can be read, the exception is printed and an empty
		/// event comes back, with its text fields and actionrealise list left null.
		/// </summary>
		public static eventgarnevex StockReadEvent(string stidevents)
		{
			eventgarnevex _evt = new eventgarnevex();

			try
			{
				string strfile = App._dirsettings.ToString() + "/" + stidevents+".sdat";
				if(!File.Exists(strfile))
				{
					strfile = App._dirsettings.ToString() + "/" + stidevents+".dat";
				}

				using(StreamReader fichier = new StreamReader(strfile))
			{
				string strread = fichier.ReadToEnd();
				string stevent = clChaine.passwordDecrypt(strread,"<encryption-passphrase>");

				_evt.stId = stidevents;
				// Kept when the isSynchronised field below cannot be parsed.
				_evt.isSynchronised = true;
				// Turns these entity forms back into the characters, so the "$£€" separator inside
				// action entries is found again if the decrypted text holds them in entity form.
				stevent = stevent.Replace("&pound;","£");
				stevent = stevent.Replace("&euro;","€");
				// These fields are optional. A missing marker makes index [1] throw, and the empty
				// catch leaves the field at its earlier value.
				try { 
					_evt.telfixe = "";
					_evt.telmob = "";
					_evt.telfixe = stevent.Split(new string[] { "evt.telfixe" }, StringSplitOptions.None)[1].Split(new String[] { "evt.telmob" }, StringSplitOptions.None)[0];
					_evt.telmob = stevent.Split(new string[] { "evt.telmob" }, StringSplitOptions.None)[1].Split(new String[] { "evt.couleur" }, StringSplitOptions.None)[0];
				}
				catch(Exception) 
				{
					 	
				}

				try { 
					_evt.location = stevent.Split(new string[] { "evt.location" }, StringSplitOptions.None)[1].Split(new String[] { "evt.datestart" }, StringSplitOptions.None)[0];
				}
				catch(Exception) 
				{}
				try { 
					_evt.couleur = stevent.Split(new string[] { "evt.couleur" }, StringSplitOptions.None)[1].Split(new String[] { "evt.location" }, StringSplitOptions.None)[0];
				}
				catch(Exception) 
				{}

				try { _evt.isSynchronised = Boolean.Parse(stevent.Split(new string[] { "evt.isSynchronised" }, StringSplitOptions.None)[1].Split(new String[] { "evt.datemodification" }, StringSplitOptions.None)[0]);}
				catch(Exception) {}

				try { _evt.TaskUrl = stevent.Split(new string[] { "evt.taskurl" }, StringSplitOptions.None)[1].Split(new String[] { "evt.isSynchronised" }, StringSplitOptions.None)[0];}
				catch(Exception) {}

				try { _evt.datemodification = stevent.Split(new string[] { "evt.datemodification" }, StringSplitOptions.None)[1].Split(new String[] { "evt.stId" }, StringSplitOptions.None)[0];}
				catch(Exception) {}

					try { _evt.datestart = stevent.Split(new string[] { "evt.datestart" }, StringSplitOptions.None)[1].Split(new String[] { "evt.dateend" }, StringSplitOptions.None)[0];
					_evt.dateend = stevent.Split(new string[] { "evt.dateend" }, StringSplitOptions.None)[1].Split(new String[] { "evt.taskurl" }, StringSplitOptions.None)[0];}
				catch(Exception) {}

					// These fields have no catch of their own. A missing "evt.titre" or later
					// marker aborts the rest of the parse, which leaves actionrealise unset.
					_evt.titre = stevent.Split(new string[] { "evt.titre" }, StringSplitOptions.None)[1].Split(new String[] { "evt._descriptionprojet" }, StringSplitOptions.None)[0];
					_evt.descriptionprojet = stevent.Split(new string[] { "evt._descriptionprojet" }, StringSplitOptions.None)[1].Split(new String[] { "evt.description" }, StringSplitOptions.None)[0];
					// The description ends at "Voir les tâches:" if that text is present, and then
					// also at the first action marker, because the actions are written straight
					// after the description.
					_evt.description = stevent.Split(new string[] { "evt.description" }, StringSplitOptions.None)[1].Split(new String[] { "Voir les tâches:" }, StringSplitOptions.None)[0];
					_evt.description = _evt.description.Split(new string[] { "evt.actionrealise" }, StringSplitOptions.None)[0];
					string[] tabactions = stevent.Split(new string[] { "evt.actionrealise" }, StringSplitOptions.None);
					System.Collections.Generic.List<string> lstactions = new System.Collections.Generic.List<string>();
					int i = 0;
					// The first piece is everything before the first action marker, so counting
					// from 1 keeps only the action texts. With no actions the list is empty.
					foreach (string staction in tabactions)
					{
					i++;
					if(i>1)
					{

						lstactions.Add(staction);
					}
					}
					_evt.actionrealise = lstactions;
					fichier.Close();
			}


			}
			catch(Exception ex)
			{
				Console.WriteLine (ex.Message);
			}
			return _evt;
		}

		/// <summary>
		/// Turns the gzip bytes into a Base64 string, which gunzipchaine reads back.
		/// </summary>
		public static string gzipchaine(string inputString)
		{
			// The bytes are read only after the GZipStream is disposed, because disposal writes
			// the final block and the gzip trailer. MemoryStream.ToArray still works after the
			// stream is closed.
			byte[] compressedBytes;
			using (var uncompressedStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(inputString)))
			{
				using (var compressedStream = new MemoryStream())
				{
					using (var compressorStream = new System.IO.Compression.GZipStream(compressedStream, System.IO.Compression.CompressionMode.Compress))
					{
						uncompressedStream.CopyTo(compressorStream);
	                   
					}
					compressedBytes = compressedStream.ToArray();
				}
			}

			return Convert.ToBase64String(compressedBytes);
		}

		/// <summary>
		/// Reverses gzipchaine: Base64 decode, then gunzip, then UTF-8 decode. Input that is not
		/// valid Base64 or gzip throws to the caller, since nothing here catches it.
		/// </summary>
		public static string gunzipchaine(string inputString)
		{
			string _uncompressedString;
			using (var compressedStream = new MemoryStream(Convert.FromBase64String(inputString)))
			{
				using (var decompressorStream = new System.IO.Compression.GZipStream(compressedStream, System.IO.Compression.CompressionMode.Decompress))
				{
					using (var decompressedStream = new MemoryStream())
					{
						decompressorStream.CopyTo(decompressedStream);
						_uncompressedString = System.Text.Encoding.UTF8.GetString(decompressedStream.ToArray());
					}
				}
			}
			return _uncompressedString;
		}



		/// <summary>
		/// Parses the marker format from a string in memory instead of a file. It fills only stId,
		/// isSynchronised, titre, descriptionprojet, description and actionrealise. On a parse
		/// error it prints the message and returns what was filled so far.
		/// </summary>
		public static eventgarnevex Serialise(string stidevents, string steventgarnevex)
		{
			eventgarnevex _evt = new eventgarnevex ();

			try
			{
				string stevent = steventgarnevex;

					_evt.stId = stidevents;
					_evt.isSynchronised = true;
					// The value ends at the first "evt.date" after the marker, which matches
					// "evt.datemodification" in text written by StockWriteEvent.
					try { _evt.isSynchronised = Boolean.Parse(stevent.Split(new string[] { "evt.isSynchronised" }, StringSplitOptions.None)[1].Split(new String[] { "evt.date" }, StringSplitOptions.None)[0]);}
					catch(Exception) {}

					_evt.titre = stevent.Split(new string[] { "evt.titre" }, StringSplitOptions.None)[1].Split(new String[] { "evt._descriptionprojet" }, StringSplitOptions.None)[0];
					_evt.descriptionprojet = stevent.Split(new string[] { "evt._descriptionprojet" }, StringSplitOptions.None)[1].Split(new String[] { "evt.description" }, StringSplitOptions.None)[0];
					_evt.description = stevent.Split(new string[] { "evt.description" }, StringSplitOptions.None)[1].Split(new String[] { "Voir les tâches:" }, StringSplitOptions.None)[0];
					_evt.description = _evt.description.Split(new string[] { "evt.actionrealise" }, StringSplitOptions.None)[0];
					string[] tabactions = stevent.Split(new string[] { "evt.actionrealise" }, StringSplitOptions.None);
					System.Collections.Generic.List<string> lstactions = new System.Collections.Generic.List<string>();
					int i = 0;
					foreach (string staction in tabactions)
					{
						i++;
						if(i>1)
						{
							var text = staction;
							// Each action text is also cut at "Voir les tâches:", which
							// StockReadEvent does not do.
							text = text.Split(new string[] { "Voir les tâches:" }, StringSplitOptions.None)[0];
							lstactions.Add(text);
						}
					}
					_evt.actionrealise = lstactions;
			}
			catch(Exception ex)
			{
				Console.WriteLine (ex.Message);
			}
		
			return _evt;
		}

        /// <summary>
        /// Points App._dir at a garneVex folder in the public Pictures directory and creates the
        /// folder if it is missing. Photos, audio and signatures are written there.
        /// </summary>
        public static void CreateDirectoryForPictures()
        {
			App._dir = new Java.IO.File(
            Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "garneVex");
            if (!App._dir.Exists())
            {
				App._dir.Mkdirs();
            }
        }

		/// <summary>
		/// Points App._dirsettings at a garneVex folder in the external storage root, where event
		/// files are kept, and creates the folder if it is missing.
		/// </summary>
		public static void CreateDirectoryForSettings()
		{
			App._dirsettings = new Java.IO.File(
				 Android.OS.Environment.ExternalStorageDirectory.Path, "garneVex");
			if (!App._dirsettings.Exists())
			{
				App._dirsettings.Mkdirs();
			}
		}



	}

	/// <summary>
	/// WebClient that applies Timeout, in milliseconds, to each request as both the overall timeout
	/// and the read/write timeout. The property starts at 0 and is passed through as it is.
	/// </summary>
	public class myWebClient : System.Net.WebClient
{
    //Time in milliseconds
    public int Timeout { get; set; }

    protected override WebRequest GetWebRequest(Uri uri)
    {
        WebRequest w = base.GetWebRequest(uri);
        w.Timeout = Timeout;
		((HttpWebRequest)w).ReadWriteTimeout = Timeout;
        return w;
    }
}


}
