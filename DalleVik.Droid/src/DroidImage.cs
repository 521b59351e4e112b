/*
 * Wraps an Android Bitmap as IImage and copies its size when constructed. A null bitmap leaves
 * Width and Height at 0, makes ToBytes log and return an empty array, and makes ToThumbnail return
 * null.
 */
using DalleVik.Portable;
using Android.Graphics;
using System.IO;
using Splat;

namespace DalleVik.Droid
{
	public class DroidImage : IImage, IEnableLogger
	{
		private Bitmap baseImage;

		public DroidImage(Bitmap bitmap)
		{
			this.baseImage = bitmap;
			if (bitmap != null)
			{
				this.Width = bitmap.Width;
				this.Height = bitmap.Height;
			}
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		public byte[] ToBytes()
		{
			if (this.baseImage == null)
			{
				this.Log().Warn ("DroidImage.ToBytes: Image was null");
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();
				return new byte[0];
			}

			byte[] bitmapData = null;
			using (var stream = new MemoryStream())
			{
				// Encodes as JPEG at quality 90, then rewinds the stream so its whole length can
				// be copied into the array.
				baseImage.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
				bitmapData = new byte[stream.Length];
				stream.Seek(0, SeekOrigin.Begin);
				stream.Read(bitmapData, 0, bitmapData.Length);           
			}
			return bitmapData;
		}

		public IImage ToThumbnail(int targetWidth, int targetHeight)
		{
			if (this.baseImage == null)
			{
				this.Log().Warn ("DroidImage.ToThumbnail: Image was null");
				return null;
			}

			// ExtractThumbnail scales and center-crops to exactly the target size, and the result
			// is wrapped in a new DroidImage.
			return new DroidImage(Android.Media.ThumbnailUtils.ExtractThumbnail (this.baseImage, targetWidth, targetHeight));
		}
	}
}
