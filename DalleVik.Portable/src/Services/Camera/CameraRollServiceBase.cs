/*
 * Provides shared photo access for platform camera-roll services: every public method first
 * requests the matching permission through the permission service and returns 0 or null when it is
 * not granted. Counting and listing photos by date range are delegated to the abstract methods a
 * platform subclass implements, while picking and capturing use Xamarin.Essentials MediaPicker.
 * Captured photos that come back without a directory are copied into the cache folder so callers
 * receive a file path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.Permissions;
using Splat;
using Xamarin.Essentials;
using Path = System.IO.Path;

namespace DalleVik.Portable.Services.Camera
{
    public abstract class CameraRollServiceBase : ICameraRollService, IEnableLogger
    {
        private readonly IPermissionService permissionService;
        private readonly IXamarinEssentialsService essentialsService;
        /// <summary>
        /// Built from the essentials service and used only to compute the cache path for copied
        /// photos.
        /// </summary>
        private readonly FileHelpers fileHelpers;

        public CameraRollServiceBase(IPermissionService permissionService,
                                     IXamarinEssentialsService essentialsService)
        {
            this.permissionService = permissionService;
            this.essentialsService = essentialsService;
            fileHelpers = new FileHelpers(essentialsService);
        }

        /// <summary>
        /// Platform hooks; the public wrappers call them only after checking the range and
        /// receiving a granted camera roll permission.
        /// </summary>
        protected abstract int GetImageCount(DateTime from, DateTime to);
        protected abstract Task<List<ImageModel>> GetImages(DateTime from, DateTime to);

        public async Task<int> GetImageCountAsync(DateTime from, DateTime to)
        {
            // A reversed range returns 0 before any permission prompt; a range where from equals
            // to is still queried.
            if (from > to)
                return 0;

            var perm = await permissionService.RequestCameraRollPermissions();
            if (perm.IsGranted())
            {
                return GetImageCount(from, to);
            }

            return 0;
        }

        public async Task<List<ImageModel>> GetImagesAsync(DateTime from, DateTime to)
        {
            // Failure here yields null rather than an empty list, so callers must check for null.
            if (from > to)
                return null;

            var perm = await permissionService.RequestCameraRollPermissions();
            if (perm.IsGranted())
            {
                return await GetImages(from, to);
            }

            return null;
        }

        public async Task<ImageModel> SelectImageAsync()
        {
            var perm = await permissionService.RequestCameraRollPermissions();
            if (perm.IsGranted())
            {
                // A cancelled pick gives a null result, which falls through to return null.
                var profile = await MediaPicker.PickPhotoAsync();
                if (profile != null)
                {
                    return new ImageModel
                    {
                        ImagePath = profile.FullPath
                    };
                }
            }

            return null;
        }

        public async Task<ImageModel> TakeImageAsync()
        {
            // Capturing needs camera permission, not the camera roll permission the other methods
            // ask for.
            var perm = await permissionService.RequestCameraPermissions();
            if (perm.IsGranted())
            {
                string photoPath = null;
                try
                {
                    // Any exception from capture is discarded, leaving photoPath null so the
                    // method returns null.
                    photoPath = await CapturePhoto();
                }
                catch
                {
                }

                if (!string.IsNullOrWhiteSpace(photoPath))
                {
                    return new ImageModel
                    {
                        ImagePath = photoPath
                    };
                }
            }

            return null;
        }

        protected virtual async Task<string> CapturePhoto()
        {
            var photo = await MediaPicker.CapturePhotoAsync();
            return await LoadPhotoAsync(photo);
        }

        async Task<string> LoadPhotoAsync(FileResult photo)
        {
            if (photo == null)
                return null;

            // A path with a directory part is used in place; only a result with no directory part
            // is copied into the cache folder.
            var dir = Path.GetDirectoryName(photo.FullPath);

            if (!string.IsNullOrWhiteSpace(dir))
                return photo.FullPath;

            // save the file into local storage
            var newFile = fileHelpers.GetCachePath(photo.FileName);

            using (var stream = await photo.OpenReadAsync())
            using (var newStream = System.IO.File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);


            return newFile;
        }

    }
}
