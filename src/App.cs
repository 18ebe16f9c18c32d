namespace jalravex
{
	/// <summary>
	/// Files shared by the screens: the pictures folder, the event files' folder, and the last
	/// photo, thumbnail and audio note made.
	/// </summary>
	public static class App
	{
		public static Java.IO.File _dir;
		public static Java.IO.File _dirsettings;
		public static Java.IO.File _file;
		public static Java.IO.File _fileThumbail;
		public static Java.IO.File _fileAudio;
	}
}
