/*
 * Upload-only sync source for images: the synchronizer's reads return nothing and deletes are
 * ignored. StoreModel posts an unsynced image's bytes to the moderation endpoint, then writes the
 * server's copy back to the repository marked as synced. Post builds a query string of location,
 * id and timestamp and sends the bytes through the base class's request helper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;

using FFImageLoading;

using System.Linq;
using System.Net.Http;
using DalleVik.Portable.Graphics;

using System.Reactive.Linq;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.Exceptions;
using System.Runtime.CompilerServices;
using DalleVik.Portable.Extensions;
using System.Threading.Tasks.Sources;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{
    public class ImageServiceClient : ServiceClientBase
                                          , IImageServiceClient
                                          , ISynchronizableSource<ImageModel>
    {
        private readonly GraphicsService graphicsService;
        private readonly ImageRepository imageRepo;
        private readonly string controllerName = "v1/images/moderate";

        public ImageServiceClient(GraphicsService graphicsService,
                                  ImageRepository imageRepo,
                                  HttpClient httpClient,
                                  IAuthStateService authService)
                                  : base(httpClient, authService)
        {
            this.graphicsService = graphicsService;
            this.imageRepo = imageRepo;
        }

        public SyncType SyncType => SyncType.CVC;

        /// <summary>
        /// Returns at once; nothing is removed locally or remotely.
        /// </summary>
        public Task DeleteModel(ImageModel model)
        {
            //synced models will not be deleted.
            return Task.CompletedTask;
        }

        /// <summary>
        /// This source never supplies models, so a pull from it yields nothing.
        /// </summary>
        public Task<ImageModel> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return Task.FromResult<ImageModel>(null);
        }

        public Task<IEnumerable<ImageModel>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            return Task.FromResult(new ImageModel[0].AsEnumerable());
        }

        /// <summary>
        /// Images already synced or lacking a cache path are skipped, and in-memory bytes take
        /// precedence over the cached file.
        /// </summary>
        public async Task StoreModel(ImageModel model)
        {
            if (model.HasBeenSynced)
                return;

            if (model?.CachePath == null)
                return;

            byte[] data = model.ImageAsByteArray ?? graphicsService.FileToBytes(model.CachePath);

            if (data != null)
            {
                var postedModel = await Post(model, data);
                postedModel.HasBeenSynced = true;

                // keepExisting false lets the server's version replace the local record. doNotSync
                // true keeps this write from being queued for upload again.
                await imageRepo.Upsert(postedModel, keepExisting: false, doNotSync: true);
            }
        }

        public async Task<ImageModel> Post(ImageModel image, byte[] bytes, CancellationTokenSource tokenSource = null)
        {
            if (image == null)
                throw new ArgumentNullException();

            var serviceUri = FormatQueryString(controllerName, CreateImageModelQueryString(image));

            using (var response = await MakeV2ImageRequest(serviceUri, bytes, image, image.Name, true, 45000, tokenSource))
            {
                // A non-success status throws here; a null response body makes Post return null.
                response.EnsureSuccessStatusCode();
                var dto = await response.DeserializeResponse<ImageModelDto>();

                return dto?.ToImageModel();
            }
        }

        /// <summary>
        /// Adds lat, lon, id and timestamp; a null image yields an empty collection.
        /// </summary>
        private QueryStringCollection CreateImageModelQueryString(ImageModel image)
        {
            var schemaVersionDictionary = new QueryStringCollection();
            if (image == null)
                return schemaVersionDictionary;

            // Invariant culture keeps a decimal point whatever the device locale, so 59.5 is never
            // sent as "59,5".
            schemaVersionDictionary["lat"] = image.GeoCoordinate.Latitude.ToString(CultureInfo.InvariantCulture);
            schemaVersionDictionary["lon"] = image.GeoCoordinate.Longitude.ToString(CultureInfo.InvariantCulture);
            schemaVersionDictionary["id"] = image.GuidKey;

            if (image.TimeStamp.HasValue)
            {
                // "O" is the ISO 8601 round-trip format, and converting to UTC first makes the
                // value carry a Z suffix.
                schemaVersionDictionary["timestamp"] = image.TimeStamp.Value.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);
            }
            else //null timestamps default to the current UtcNow
            {
                schemaVersionDictionary["timestamp"] = DateTime.UtcNow.ToUniversalTime().ToString(provider: CultureInfo.InvariantCulture,
                                                                                                  format: "O");
            }

            return schemaVersionDictionary;
        }
    }
}
