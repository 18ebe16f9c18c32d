// Stand-in for Mono.Android's Java bindings (Java.Lang, Java.IO, Java.Interop): only the members
// that the app calls. Java.IO.File wraps a path on this machine's disk.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public void UnregisterFromRuntime() { }
		public void Dispose() { }
	}

	public class String : Object
	{
		readonly string value;
		public String(string value) { this.value = value; }
		public override string ToString() => value;
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		/// <summary>
		/// Path is made absolute here, unlike Java's File, whose Path keeps the path as given while
		/// AbsolutePath resolves it.
		/// </summary>
		public File(string path) { Path = System.IO.Path.GetFullPath(path); }
		public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }
		public File(File parent, string child) : this(parent.Path, child) { }
		public string Path { get; }
		public string AbsolutePath => Path;
		public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
		public bool Mkdirs() => System.IO.Directory.CreateDirectory(Path).Exists;
		public override string ToString() => Path;
	}

	public class IOException : Exception
	{
		public IOException(string message) : base(message) { }
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public class ExportAttribute : Attribute { }
}
