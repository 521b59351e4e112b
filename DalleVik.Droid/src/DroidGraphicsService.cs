/*
 * Loads images from disk for display: it reads the size, decodes at a power-of-two downscale near
 * 1024 pixels, and rotates by EXIF or media store orientation. ImageFromFile runs that pipeline on
 * a background thread and blocks until it finishes, handing the bitmap back through a shared
 * field. Saving to the gallery reloads the file through that same path, so the saved copy is
 * downscaled and re-encoded as JPEG. Drawable lookup uses reflection on the generated resource
 * class.
 */
using System.IO;
using System;
using Android.Graphics;
using Android.Media;
using DalleVik.Portable;
using DalleVik.Portable.Graphics;
using DalleVik.Portable.Extensions;
using Acr.UserDialogs;
using DalleVik.Portable.Services;
using Android.Content;
using System.Threading.Tasks;
using System.Linq;
using Splat;

namespace DalleVik.Droid
{
	public class DroidGraphicsService : GraphicsService, IEnableLogger
	{
		private readonly IThreadInvocationHelper threadHelper;

		/// <summary>
		/// Written by the background work in ImageFromFile and read after Wait returns; it is the
		/// only way the decoded bitmap reaches the caller.
		/// </summary>
		Bitmap bitmapToDisplay;

		Context context;

		public DroidGraphicsService(IXamarinEssentialsService essentialsService, Context context, IThreadInvocationHelper threadHelper) : base(essentialsService)
		{
			this.context = context;
			this.threadHelper = threadHelper;
		}

		#region Pathetic Android's way of downscaling
		/// <summary>
		/// Needs OutWidth/OutHeight already filled by a bounds-only decode. For a 4000x3000 image
		/// and 1024x1024: halves are 2000 and 1500, both above 1024 at sample 1, so it doubles to
		/// 2; at 2 they are 1000 and 750, so it stops and returns 2, giving about 2000x1500. It
		/// returns 1 when neither dimension exceeds the request.
		/// </summary>
		public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth,
		                                        int reqHeight)
		{
			// Raw height and width of image
			float height = options.OutHeight;
			float width = options.OutWidth;
			double inSampleSize = 1D;

			if (height > reqHeight || width > reqWidth)
			{
				int halfHeight = (int)(height / 2);
				int halfWidth = (int)(width / 2);
				// Calculate the largest inSampleSize value that is a power of 2 and keeps both
				// height and width larger than the requested height and width.
				while ((halfHeight / inSampleSize) > reqHeight
					&& (halfWidth / inSampleSize) > reqWidth)
					inSampleSize *= 2;
			}

			return (int)inSampleSize;
		}
		#endregion

		/// <summary>
		/// Looks for a static field named after the file without its extension, so "icon.png"
		/// checks Resource.Drawable.icon. A missing field makes GetField return null, the call on
		/// it throws, and the catch returns false.
		/// </summary>
		public override bool DoesLocalResourceExist(string filename)
		{
			var name = System.IO.Path.GetFileNameWithoutExtension(filename);
			try
			{					
				return ((int)typeof(Resource.Drawable).GetField(name).GetValue(null)) != 0;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Blocks the calling thread with Wait until decoding and rotation finish on the background
		/// thread.
		/// </summary>
		public override IImage ImageFromFile(string sourceFile)
		{
			var maxWidthOrHeight = 1024;

			//scale down image for display
			threadHelper.InvokeOnBackgroundThread(async () =>
				{
					try {
						var options = await this.GetBitmapOptionsOfImageAsync(sourceFile);
						var scaledImage = await this.LoadScaledDownBitmapForDisplayAsync(sourceFile, options, maxWidthOrHeight, maxWidthOrHeight);
						bitmapToDisplay = scaledImage;
						bitmapToDisplay = this.RotateBitmap(sourceFile, bitmapToDisplay);
					} catch (Exception ex) {
						// Breaks into an attached debugger, then logs and continues, so a failed
						// load ends in the null check below.
						if (System.Diagnostics.Debugger.IsAttached)
							System.Diagnostics.Debugger.Break();
						this.Log().Warn(ex, "DroidGraphicsService.ImageFromFile: Crash in bitmap.");
					}
				}).Wait();

			if (bitmapToDisplay == null)
			{
				this.Log().Warn("DroidGraphicsService.ImageFromFile: File not found", sourceFile ?? "[NULL]");
				return null;
			}

			return new DroidImage(bitmapToDisplay);
		}

		public override IImage ImageFromByteArray(byte[] sourceArray)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The bytes come from the downscaled image in ImageFromFile, encoded by
		/// DroidImage.ToBytes. A missing image is logged and the method returns without touching
		/// the media store.
		/// </summary>
		public override async Task SaveImageToGalleryAsync(string path)
		{
			var file = ImageFromFile(path);
			if (file == null)
			{
				this.Log().Warn("DroidGraphicsService.SaveImageToGalleryAsync: File not found", path ?? "[NULL]");
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();
				return;
			}

			byte[] bitmapData = file.ToBytes();
			ContentValues content = new ContentValues();
			long ms = (long)SyncTime.ToUnixMilliseconds(SyncTime.UtcNow);
			// Keeps the last path segment, so "/a/b/c.jpg" becomes "c.jpg".
			String filename = path.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
			content.Put("_display_name", filename);
			content.Put("date_added", ms);
			content.Put("datetaken", ms);
			content.Put("mime_type", "image/jpeg");

			// Inserts the gallery row first; the JPEG bytes are then written to the URI it
			// returns.
			Android.Net.Uri imageUri = context.ContentResolver.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, content);
			Stream outstream = context.ContentResolver.OpenOutputStream(imageUri);
			try
			{
				outstream.Write(bitmapData, 0, bitmapData.Length);
			}
			finally
			{
				outstream.Close();
				outstream.Dispose();
			}

			await Task.Delay(0);
		}

		/// <summary>
		/// Changes the options it is given, so pass the options from GetBitmapOptionsOfImageAsync,
		/// whose OutWidth/OutHeight the sample size calculation reads. Clearing InJustDecodeBounds
		/// makes this decode return pixels.
		/// </summary>
		public async Task<Bitmap> LoadScaledDownBitmapForDisplayAsync(string sourceFile, BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			// Calculate inSampleSize
			options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

			// Decode bitmap with inSampleSize set
			options.InJustDecodeBounds = false;

			return await BitmapFactory.DecodeFileAsync(sourceFile, options);
		}

		/// <summary>
		/// When EXIF has no orientation, it asks the media store, using a URI built from the file
		/// name alone. Each rotation builds a new bitmap through a matrix; flips and transposes
		/// leave the bitmap as it is, and values not listed fall to default, which rotates by 90
		/// degrees.
		/// </summary>
		public Bitmap RotateBitmap(string sourceFile, Bitmap resizedBitmap)
		{
			var exif = new ExifInterface(sourceFile);
			var orientation = (Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined);

			Matrix matrix = new Matrix();

			if (orientation == Orientation.Undefined)
			{
				var photoUri = Android.Net.Uri.Parse(System.IO.Path.GetFileName(sourceFile));
				orientation = GetOrientation(context, photoUri);                
			}

			switch (orientation)
			{
				case Orientation.Rotate180:
					{
						matrix.PreRotate(180);
						resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);//resizedBitmap.filter
						matrix.Dispose();
						matrix = null;
						break;
					}
				case Orientation.Rotate90:
					{
						matrix.PreRotate(90);
						resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
						matrix.Dispose();
						matrix = null;
						break;
					}
				case Orientation.Rotate270:
					{
						matrix.PreRotate(270);
						resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
						matrix.Dispose();
						matrix = null;
						break;
					}
				case Orientation.Undefined:
				case Orientation.Normal:
				case Orientation.FlipHorizontal:
				case Orientation.FlipVertical:
				case Orientation.Transpose:
				case Orientation.Transverse:
					{
						break;
					}
				default:
					{
						matrix.PreRotate(90);
						resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
						matrix.Dispose();
						matrix = null;
						break;
					}
			}
				
			return resizedBitmap;
		}

		public async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(string sourceFile)
		{
			// InJustDecodeBounds makes the decode fill only the size fields and allocate no
			// pixels.
			var options = new BitmapFactory.Options { InJustDecodeBounds = true };
			await BitmapFactory.DecodeFileAsync(sourceFile, options);
			return options;
		}

		/// <summary>
		/// A null cursor or any row count other than one yields Undefined; otherwise the first
		/// row's orientation integer is cast to Orientation. Every non-null cursor is closed.
		/// </summary>
		private static Orientation GetOrientation(Context context, Android.Net.Uri photoUri)
		{
			Android.Database.ICursor cursor = context.ContentResolver.Query(photoUri, new[] { "orientation" }, null, null, null);

			if (cursor == null)
			{
				/*
				 * Gallery app returning nothing, 
				 * so we return undefined orientation which is 0
				 */
				return Orientation.Undefined;
			}

			if (cursor.Count != 1)
			{
				cursor.Close();
				return Orientation.Undefined;
			}

			cursor.MoveToFirst();
			int orientation = cursor.GetInt(0);
			cursor.Close();
			return (Orientation)orientation;
		}
	}
}
