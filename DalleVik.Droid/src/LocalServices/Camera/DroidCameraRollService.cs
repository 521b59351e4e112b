/*
 * Reads photos from the device's MediaStore within a time window and takes new photos with the
 * camera app. Queries use the shared static columns array, which GetImagesQPlus or GetImagesLegacy
 * sets just before calling GetImageCursor. From Android Q on, each image is decoded, rotated
 * upright and re-encoded to JPEG bytes, and its location comes from EXIF. On older versions the
 * file path, the latitude and longitude columns, a mini thumbnail path and the EXIF rotation are
 * read instead, and no image bytes are loaded. CapturePhoto turns the camera activity result into
 * a task that yields the path of a saved JPEG.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Provider;
using Android.Database;
using Android.Graphics;
using System.IO;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.Camera;
using DalleVik.Portable.Services.Permissions;
using DalleVik.Portable.Services;
using Android.Net;
using Android.Media;
using System.Text;
using Android.OS;
using Android.App;
using Splat;

namespace DalleVik.Droid.LocalServices.Camera
{
    public class DroidCameraRollService : CameraRollServiceBase
    {
        /// <summary>
        /// The projection for GetImageCursor; it holds whichever list the last GetImages call
        /// assigned, and the same list is used by GetImageCount.
        /// </summary>
        static string[] columns;
        public DroidCameraRollService(IPermissionService permissionService,
                    IXamarinEssentialsService essentialsService)
            : base(permissionService, essentialsService) { }

        /// <summary>
        /// Counts the images taken inside the window; a null cursor, for example when there is no
        /// activity, counts as 0.
        /// </summary>
        protected override int GetImageCount(DateTime from, DateTime to)
        {
            var cursor = GetImageCursor(from, to);
            return cursor?.Count ?? 0;
        }

        /// <summary>
        /// Both paths run synchronously on the calling thread; Task.FromResult only wraps their
        /// result. Any exception is logged and gives an empty list.
        /// </summary>
        protected override async Task<List<ImageModel>> GetImages(DateTime from, DateTime to)
        {
            try
            {
                // Q and later take the MediaStore-and-EXIF path; earlier versions read file paths
                // and the location columns directly.
                if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.Q)
                {
                    return await Task.FromResult(GetImagesQPlus(from, to));
                }

                return await Task.FromResult(GetImagesLegacy(from, to));
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to pull images from device");
            }

            return await Task.FromResult(new List<ImageModel>());
        }

        /// <summary>
        /// Starts the camera app and completes the task from its result: the saved file path on
        /// success, cancellation when the user backs out, or an exception.
        /// </summary>
        protected override Task<string> CapturePhoto()
        {
            var imageCaptureIntent = new Intent(MediaStore.ActionImageCapture);

            // static request code
            const int requestCode = 1064;

            var tcs = new TaskCompletionSource<string>();

            // The callback matches on request code 1064, so results for other requests leave this
            // task alone.
            MainActivity.Activity.StartActivity(imageCaptureIntent, requestCode, (code, result, intent) =>
            {
                // A different request code is ignored; a cancelled capture cancels the task.
                if (code != requestCode || result != Result.Ok)
                {
                    if (code == requestCode)
                    {
                        tcs.TrySetCanceled();
                    }
                    return;
                }

                // on return, get image and save to file
                var androidBitmap = (Bitmap)intent.Extras.Get("data");

                if (androidBitmap != null)
                {
                    try
                    {
                        string imagePath = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, Guid.NewGuid().ToString() + ".jpg");

                        using (var outStream = new FileStream(imagePath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            // Quality 100 keeps the whole camera bitmap in a new file named by a
                            // fresh GUID in AppDataDirectory.
                            androidBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, outStream);
                        }
                        tcs.TrySetResult(imagePath);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }

                // This line also runs after a success, but TrySetException does nothing once the
                // task is done, so it only has an effect when the bitmap was null.
                tcs.TrySetException(new InvalidOperationException("Camera activity returned no bitmap."));
            });
            return tcs.Task;
        }

        private List<ImageModel> GetImagesQPlus(DateTime from, DateTime to)
        {
            // Set before GetImageCursor runs, because the query uses this shared projection.
            columns = new[] {   "_id",
                                "datetaken",
                                "date_added",
                                "height",
                                "width",
                                "orientation",
                                };

            var imageModels = new List<ImageModel>();
            var cursor = GetImageCursor(from, to);
            if (cursor == null)
            {
                // With no cursor this returns null, not an empty list, and GetImages passes the
                // null on.
                return null;
            }

            var dateTakenColumnIndex = cursor.GetColumnIndex("datetaken");
            var orientationColumnIndex = cursor.GetColumnIndex("orientation");

            int size = cursor.Count;
            // The cursor is sorted by _id descending, so the list runs from the newest image to
            // the oldest.
            for (int i = 0; i < size; i++)
            {
                cursor.MoveToPosition(i);
                var uriPath = ContentUris.WithAppendedId(
                    MediaStore.Images.Media.ExternalContentUri, cursor.GetLong(
                        cursor.GetColumnIndex("_id")));

                using (var imageStream = MainActivity.Activity.ContentResolver.OpenInputStream(uriPath))
                {
                    var bitmap = BitmapFactory.DecodeStream(imageStream);
                    // Opens the image a second time, with SetRequireOriginal, to read its EXIF
                    // location; a failure there gives 0,0.
                    var geoCoordinates = GeoCoordinates(uriPath);

                    var dateTakenMilliseconds = cursor.GetLong(dateTakenColumnIndex);
                    var lat = geoCoordinates[0];
                    var lon = geoCoordinates[1];
                    var imageOrientationInDegrees = cursor.GetInt(orientationColumnIndex);
                    byte[] bitmapData;

                    using (var stream = new MemoryStream())
                    {
                        // Example: an orientation of 90 rotates the bitmap a quarter turn, so the
                        // height and width stored below are those of the upright image.
                        if (imageOrientationInDegrees > 0)
                        {
                            Matrix matrix = new Matrix();
                            matrix.SetRotate(imageOrientationInDegrees);
                            bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width,
                                                                       bitmap.Height, matrix, false);
                        }
                        // Quality 50 makes the in-memory bytes smaller; the image is not written
                        // to a file on this path.
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                        bitmapData = stream.ToArray();
                    }

                    var model = new ImageModel
                    {
                        GeoCoordinate = new GeoCoordinate(lat, lon),
                        CreationDate = SyncTime.FromUnixMilliseconds(dateTakenMilliseconds),
                        TimeStamp = SyncTime.FromUnixMilliseconds(dateTakenMilliseconds),
                        ImageAsByteArray = bitmapData,
                        OriginalHeight = bitmap.Height,
                        OriginalWidth = bitmap.Width,
                    };
                    imageModels.Add(model);
                }
            }

            return imageModels;
        }

        /// <summary>
        /// Window bounds become Unix milliseconds, matching the datetaken column. Both bounds are
        /// exclusive, so an image taken exactly at from or to is left out.
        /// </summary>
        private ICursor GetImageCursor(DateTime from, DateTime to)
        {
            var fromTimeStamp = (long)SyncTime.ToUnixMilliseconds(from);
            var toTimeStamp = (long)SyncTime.ToUnixMilliseconds(to);

            if (MainActivity.Activity == null || MainActivity.Activity.ContentResolver == null)
            {
                return null;
            }

            // Returns null when there is no activity or resolver. Otherwise the query uses the
            // current columns array, sorted by _id descending.
            return MainActivity.Activity.ContentResolver.Query(
                                MediaStore.Images.Media.ExternalContentUri,
                                columns,
                                "datetaken>? and datetaken<?",
                                new[] { string.Empty + fromTimeStamp, string.Empty + toTimeStamp },
                                "_id DESC");
        }

        /// <summary>
        /// Returns {latitude, longitude} read from the original file's EXIF. Any exception, or an
        /// image with no location tag, gives {0, 0}.
        /// </summary>
        private float[] GeoCoordinates(Android.Net.Uri uri)
        {
            try
            {
                float[] latlng = new float[2];
                Android.Net.Uri originalUri = MediaStore.SetRequireOriginal(uri);
                Stream stream = MainActivity.Activity.ContentResolver.OpenInputStream(originalUri);
                if (stream != null)
                {
                    ExifInterface exif = new ExifInterface(stream);
                    exif.GetLatLong(latlng);
                }
                stream.Close();
                return latlng;
            }
            catch
            {
                return new float[2];
            }
        }

        /// <summary>
        /// The legacy path reads everything from cursor columns and file paths and loads no image
        /// bytes into memory.
        /// </summary>
        private List<ImageModel> GetImagesLegacy(DateTime from, DateTime to)
        {
            // Includes _data, latitude and longitude, which only this path reads.
            columns = new[] {   "_data",
                                "latitude",
                                "longitude",
                                "_id",
                                "datetaken",
                                "date_added",
                                "height",
                                "width"
                            };

            var imageModels = new List<ImageModel>();
            var cursor = GetImageCursor(from, to);
            if (cursor == null)
            {
                return null;
            }

            var idColumnIndex = cursor.GetColumnIndex("_id");
            var dateTakenColumnIndex = cursor.GetColumnIndex("datetaken");
            var longitudeColumnIndex = cursor.GetColumnIndex("longitude");
            var latitudeColumnIndex = cursor.GetColumnIndex("latitude");
            var dataColumnIndex = cursor.GetColumnIndex("_data");
            var heightColumnIndex = cursor.GetColumnIndex("height");
            var widthColumnIndex = cursor.GetColumnIndex("width");

            int size = cursor.Count;
            for (int i = 0; i < size; i++)
            {
                cursor.MoveToPosition(i);
                var dataPath = cursor.GetString(dataColumnIndex);
                var imageId = cursor.GetInt(idColumnIndex);
                var dateTakenMilliseconds = cursor.GetLong(dateTakenColumnIndex);
                var lat = cursor.GetDouble(latitudeColumnIndex);
                var lon = cursor.GetDouble(longitudeColumnIndex);
                var height = cursor.GetInt(heightColumnIndex);
                var width = cursor.GetInt(widthColumnIndex);
                // Each image costs extra queries here: the thumbnail lookup and an EXIF read of
                // the full file.
                var thumbImagePath = GetThumbnailPathLegacy(imageId);
                var imageOrientationInDegrees = GetImageRotationLegacy(dataPath);

                var model = new ImageModel
                {
                    GeoCoordinate = new GeoCoordinate(lat, lon),
                    CreationDate = SyncTime.FromUnixMilliseconds(dateTakenMilliseconds),
                    TimeStamp = SyncTime.FromUnixMilliseconds(dateTakenMilliseconds),
                    ImagePath = dataPath,
                    OriginalHeight = height,
                    OriginalWidth = width,
                    ThumbnailPath = thumbImagePath,
                    ImagePathOrientationInDegrees = imageOrientationInDegrees
                };
                imageModels.Add(model);
            }

            return imageModels;
        }

        /// <summary>
        /// Looks up the mini thumbnail. If there is none, GetThumbnail is called first, which
        /// creates it, and the lookup runs again. Returns an empty string if there is still no
        /// thumbnail.
        /// </summary>
        private string GetThumbnailPathLegacy(int imageId)
        {
            string path = string.Empty;
            var cursor = MediaStore.Images.Thumbnails.QueryMiniThumbnail(Application.Context.ContentResolver, imageId, ThumbnailKind.MiniKind, null);
            if (cursor != null && cursor.Count > 0)
            {
                cursor.MoveToFirst();
                path = cursor.GetString(cursor.GetColumnIndex("_data"));
            }

            if (path == string.Empty)
            {
                MediaStore.Images.Thumbnails.GetThumbnail(Application.Context.ContentResolver, imageId, ThumbnailKind.MiniKind, null);
                cursor = MediaStore.Images.Thumbnails.QueryMiniThumbnail(Application.Context.ContentResolver, imageId, ThumbnailKind.MiniKind, null);

                if (cursor != null && cursor.Count > 0)
                {
                    cursor.MoveToFirst();
                    path = cursor.GetString(cursor.GetColumnIndex("_data"));
                }
            }
            return path;
        }

        /// <summary>
        /// Turns the EXIF orientation tag into clockwise degrees. Example: tag 6 gives 90. Tag 1, a
        /// missing tag and any other value give 0.
        /// </summary>
        private int GetImageRotationLegacy(string imagePath)
        {
            ExifInterface exifInterface = new ExifInterface(imagePath);
            int orientation = exifInterface.GetAttributeInt(ExifInterface.TagOrientation, 1);
            switch (orientation)
            {
                case 3:
                    return 180;

                case 6:
                    return 90;

                case 8:
                    return 270;
            }
            return 0;
        }
    }
}
