/*
 * Prepares images for upload. Each image gets a local cache path and is recorded in the image
 * repository for later sync; a downsampled copy is written, and GPS coordinates can be read from
 * its EXIF metadata. Per-image failures are logged and skipped rather than thrown, so callers get
 * back only the images that made it through. PostImage validates its input and hands the bytes to
 * the image service client.
 */
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using DalleVik.Portable.Graphics;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Models;
using FFImageLoading;
using DalleVik.Portable.Synchronizer2;

using Xamarin.Essentials;
using Splat;

namespace DalleVik.Portable.Services
{
    public class ImageService
        : IImageService
        , IEnableLogger
    {
        private readonly IImageServiceClient imageServiceClient;
        private readonly FileHelpers fileHelpers;
        private readonly GraphicsService graphicsService;
        private readonly ImageRepository imageRepository;
        private readonly ISynchronizer synchronizer;
        private readonly IXamarinEssentialsService xamarinEssentialsService;

        public ImageService(IImageServiceClient imageServiceClient,
                            FileHelpers fileHelpers,
                            GraphicsService graphicsService,
                            ImageRepository imageRepository,
                            ISynchronizer synchronizer,
                            IXamarinEssentialsService xamarinEssentialsService)
        {
            this.imageServiceClient = imageServiceClient;
            this.fileHelpers = fileHelpers;
            this.graphicsService = graphicsService;
            this.imageRepository = imageRepository;
            this.synchronizer = synchronizer;
            this.xamarinEssentialsService = xamarinEssentialsService;
        }

        //Store a collection as locally downsampled images.
        public IEnumerable<ImageModel> GetDownsampledImagePaths(IEnumerable<ImageModel> images)
        {
            // Overwrites CachePath on every image, even one already set, and returns the same
            // sequence with its objects changed in place.
            foreach (ImageModel cachedImage in images)
            {
                var guidKey = cachedImage.GuidKey;
                cachedImage.CachePath = fileHelpers.GetCachePath(guidKey);
            }

            return images;
        }

        public async Task<IEnumerable<ImageModel>> DownsampleImages(IEnumerable<ImageModel> images)
        {
            List<ImageModel> successfulImages = new List<ImageModel>();

            foreach (ImageModel cachedImage in images)
            {
                // An existing CachePath is kept here, unlike in GetDownsampledImagePaths.
                if (!string.IsNullOrEmpty(cachedImage.CachePath))
                {
                    //do nothing, it already exists
                }
                else
                {

                    var guidKey = cachedImage.GuidKey;
                    cachedImage.CachePath = fileHelpers.GetCachePath(guidKey);
                }

                // The repository write comes before downsampling. An image whose downsample then
                // fails keeps its repository record, queued for sync, but is left out of the
                // result.
                try
                {
                    //Get a boost by storing the locally downsampled image in repo now and upserting
                    //  to CVC later if we have a service.
                    await imageRepository.Upsert(cachedImage, keepExisting: true, doNotSync: false);
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, $"Silent Error. Failed to Create Local ImageModel in repository: {cachedImage.GuidKey}. Skipping to next image.");
                    continue;
                }

                // On iOS the in-memory bytes are the source when present; otherwise the file at
                // ImagePath is read. Either way the output goes to CachePath.
                try
                {
                    //column displayed photos in editor frame are 300px, could
                    //  get ugly if we overly downsample
                    if(cachedImage.ImageAsByteArray != null && xamarinEssentialsService.DevicePlatform == DevicePlatform.iOS)
                        graphicsService.DownsampleImage(cachedImage.ImageAsByteArray, cachedImage.CachePath, 2048);
                    else
                        graphicsService.DownsampleImage(cachedImage.ImagePath, cachedImage.CachePath, 2048);
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, $"Silent Error. Failed to Downsample ImageModel: {cachedImage.GuidKey}. Skipping to next image.");

                    //Just ignore this image and go to the next.
                    continue;
                }

                // Reached only when both the repository write and the downsample succeeded.
                successfulImages.Add(cachedImage);
            }

            return successfulImages;
        }

        /// <summary>
        /// Get the geo-coordinate value from the exif metadata embedded in the image.
        /// 
        /// The passed image must exist on the device.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public GeoCoordinate GetImageGeoLocationFromExif(string path)
        {
            // Stays (0, 0) when the file has no GPS directory or reading fails, which callers
            // cannot tell apart from a real position at 0, 0.
            GeoCoordinate imgLoc = new GeoCoordinate(0, 0);

            try
            {
                var directories = ImageMetadataReader.ReadMetadata(path);

                // Only the first GPS directory found is used.
                var subIfdDirectory = directories.OfType<GpsDirectory>().FirstOrDefault();

                if (subIfdDirectory != null)
                {
                    var location = subIfdDirectory.GetGeoLocation();
                    imgLoc = new GeoCoordinate(location.Latitude, location.Longitude);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Silent Error. Failed to get Location from EXIF for: {path}.");
            }

            return imgLoc;
        }

        /// <summary>
        /// Upload the image bytes to the image service.
        /// </summary>
        public async Task PostImage(ImageModel image, byte[] bytes)
        {
            // A null image throws ArgumentNullException and an empty array throws
            // ArgumentException before any request; the model the client returns is discarded.
            if (image == null)
                throw new ArgumentNullException();

            if (!bytes.Any())
                throw new ArgumentException("bytes byte[] cannot be empty");

            await imageServiceClient.Post(image, bytes);
        }
    }
}
