/*
 * Extension methods on IUserDialogs that let the user pick a photo from the library or take one
 * with the camera, then downsample it into a cache file and return that file's path. The first
 * overload resolves its media picker, file helpers and graphics service from the TinyIoC container
 * inside Downsample. The second overload takes those services as arguments. Both return null when
 * the user cancels or no photo comes back. The error helper shows an alert and then logs a
 * warning.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public static class IUserDialogsExtensions
    {
        public static async Task<string> PickOrTakePhotoAsync(
            this IUserDialogs dialogService,
            string targetFileName,
            IEnableLogger logger)
        {
            string targetPath = null;
            LogHost.Default.Info("PHOTO: Awaiting user");
            string[] options = { "Photo Library", "Camera" };
            // Null means no destructive button. Cancel, or any other text, matches neither option
            // below and leads to a null result.
            string result = await dialogService.ActionSheetAsync("Add a Photo", "Cancel", null, options);

            if (result == "Photo Library")
            {
                // The bool only picks the source: true means library, false means camera.
                targetPath = await Downsample(true, targetFileName, dialogService, logger);
            }
            else if (result == "Camera")
            {
                targetPath = await Downsample(false, targetFileName, dialogService, logger);
            }
            else
            {
                LogHost.Default.Info("PHOTO: Cancelled");
            }

            return targetPath;
        }

        public static async Task<string> PickOrTakePhotoAsync(this IUserDialogs dialogService, string targetFileName,
            Services.Camera.ICameraRollService cameraRollService, FileHelpers fileHelpers, Graphics.GraphicsService graphicsService)
        {
            // Any choice other than the two options, including Cancel, returns null.
            string result = await dialogService.ActionSheetAsync("Add a Photo", "Cancel", null, "Photo Library", "Camera");
            if (result != "Photo Library" && result != "Camera")
                return null;
            var image = result == "Camera" ? await cameraRollService.TakeImageAsync() : await cameraRollService.SelectImageAsync();
            // A missing image or an empty path both mean nothing was picked.
            if (string.IsNullOrEmpty(image?.ImagePath))
                return null;
            var targetPath = fileHelpers.GetCachePath(targetFileName);
            // The original is left in place. Only the downsampled copy at the cache path is
            // returned.
            graphicsService.DownsampleImage(image.ImagePath, targetPath, 1024);
            return targetPath;
        }

        public static async Task ShowAndLogErrorMessage(this IUserDialogs dialogService, string message, IEnableLogger logger)
        {
            // Awaiting the alert means the warning is logged only after the user dismisses it.
            await dialogService.AlertAsync(message, "Error", null);
            LogHost.Log(logger).Warn(message);
        }

        private static async Task<string> Downsample(bool toGallery, string targetFileName, IUserDialogs dialogService, IEnableLogger logger)
        {
            // Resolved on each call, so each of these services must already be registered in the
            // current container.
            var mediaPicker = TinyIoC.TinyIoCContainer.Current.Resolve<Acr.XamForms.Mobile.Media.IMediaPicker>();
            var fileHelper = TinyIoC.TinyIoCContainer.Current.Resolve<FileHelpers>();
            var graphicsService = TinyIoC.TinyIoCContainer.Current.Resolve<Graphics.GraphicsService>();
            Acr.XamForms.Mobile.Media.IMediaFile photo;
            if (toGallery)
            {
                photo = await mediaPicker.PickPhotoWithServiceCheck(dialogService, logger);
            }
            else
            {
                photo = await mediaPicker.TakePhotoWithServiceCheck(dialogService, logger);
            }
            // A null photo returns before any cache path is computed or any file is written.
            if (photo == null)
                return null;

            LogHost.Default.Info("PHOTO: Raw " + photo.Path);

            var targetPath = fileHelper.GetCachePath(targetFileName);
            // Only a library pick goes through ImageToGallery, and that happens before
            // downsampling.
            if (toGallery)
            {
                graphicsService.ImageToGallery(photo.Path);
            }
            LogHost.Default.Info("PHOTO: New " + targetPath);
            // The downsampled copy is written to the cache path, and that path is returned.
            graphicsService.DownsampleImage(photo.Path, targetPath, 1024);

            return targetPath;
        }
    }
}
