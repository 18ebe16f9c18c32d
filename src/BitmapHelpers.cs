using System;
using System.IO;
using Android.Graphics;

namespace jalravex
{
	public static class BitmapHelpers
	{
		/// <summary>
		/// Rewrites the JPEG at fileName so that its longer side is at most maxSize.
		/// </summary>
		public static void LoadAndResizeNoThumbailBitmap(string fileName, int maxSize)
		{
			Bitmap bitmap = BitmapFactory.DecodeFile(fileName);
			float ratio = Math.Min(1f, (float)maxSize / Math.Max(bitmap.Width, bitmap.Height));
			Save(Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * ratio), (int)(bitmap.Height * ratio), true), fileName);
		}

		/// <summary>
		/// Writes at thumbName a thumbnail of the photo, 256 px wide as the page shows it.
		/// </summary>
		public static void LoadAndResizeThumbailBitmap(string thumbName, string fileName)
		{
			Bitmap bitmap = BitmapFactory.DecodeFile(fileName);
			Save(Bitmap.CreateScaledBitmap(bitmap, 256, Math.Max(1, bitmap.Height * 256 / bitmap.Width), true), thumbName);
		}

		static void Save(Bitmap bitmap, string fileName)
		{
			using (Stream os = File.Create(fileName))
			{
				bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, os);
			}
		}
	}
}
