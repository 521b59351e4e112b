/*
 * Picks a photo from the gallery or takes one with the camera, checking first that the service is
 * available. When it is not, the user sees an error dialog and the caller gets null instead of a
 * file.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Acr.XamForms.Mobile.Media;
using Splat;

namespace DalleVik.Portable
{
    public static class MediaPickerExtensions
    {
        public static Task<IMediaFile> PickPhotoWithServiceCheck(this IMediaPicker mediaPicker, IUserDialogs dialogService, IEnableLogger logger) =>
            WithServiceCheck(mediaPicker.IsPhotoGalleryAvailable, mediaPicker.PickPhoto, "The photo gallery is not available.", dialogService, logger);

        public static Task<IMediaFile> TakePhotoWithServiceCheck(this IMediaPicker mediaPicker, IUserDialogs dialogService, IEnableLogger logger) =>
            WithServiceCheck(mediaPicker.IsCameraAvailable, mediaPicker.TakePhoto, "The camera is not available.", dialogService, logger);

        /// <summary>
        /// The availability flag is read by the public method when it builds this call. The get
        /// delegate is invoked only when that flag was true.
        /// </summary>
        private static async Task<IMediaFile> WithServiceCheck(bool available, System.Func<Task<IMediaFile>> get, string message, IUserDialogs dialogService, IEnableLogger logger)
        {
            if (available)
                return await get();
            await dialogService.ShowAndLogErrorMessage(message, logger);
            return null;
        }
    }
}
