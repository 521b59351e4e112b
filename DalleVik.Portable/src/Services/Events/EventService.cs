using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services.Events
{
    /// <summary>
    /// A <c><see cref="IEvent"/></c> that handles remote service requests.
    /// </summary>
    public class EventService : IEventService, IEnableLogger
    {
        private readonly IEventRepository eventRepository;
        private readonly IEventServiceClient eventServiceClient;
        private readonly ISynchronizer synchronizer;
        private readonly IRideTypeService rideTypeService;
        private readonly IImageService imageService;

        /// <summary>
        /// Initializes a new instance of the <c><see cref="EventService"/></c> class.
        /// </summary>
        /// <param name="eventRepository">eventRepository</param>
        /// <param name="eventServiceClient">eventServiceClient</param>
        /// <param name="synchronizer">synchronizer</param>
        /// <param name="imageService">imageService</param>
        /// <param name="rideTypeService">rideTypeService</param>
        public EventService(IEventRepository eventRepository, IEventServiceClient eventServiceClient, ISynchronizer synchronizer, IRideTypeService rideTypeService, IImageService imageService)
        {
            this.eventRepository = eventRepository;
            this.eventServiceClient = eventServiceClient;
            this.synchronizer = synchronizer;
            this.rideTypeService = rideTypeService;
            this.imageService = imageService;
        }

        /// <summary>
        /// Retrieves a collection of <c><see cref="IEvent"/></c>
        /// </summary>
        /// <returns>The list of <c><see cref="IEvent"/></c> models.</returns>
        public async Task<IEnumerable<Event>> GetEvents()
        {
            var events = await this.eventRepository.GetAll();
            return events ?? new List<Event>();
        }

        /// <summary>
        /// Retrieves a single <c><see cref="IEvent"/></c>
        /// </summary>
        /// <param name="id">The event identifier.</param>
        /// <returns>The requested event, or null if it was not found.</returns>
        public async Task<Event> GetEvent(Guid id)
        {
            try
            {
                return await this.eventRepository.Get(id.ToString());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Remotely creates a specific <c><see cref="IEvent"/></c>
        /// </summary>
        /// <returns>The created event.</returns>
        /// <param name="eventModel">The event.</param>
        public async Task<Event> CreateEvent(Event eventModel)
        {
            if (eventModel == null)
            {
                throw new ArgumentNullException(nameof(eventModel));
            }

            // For the ORV SKU, any ride types the caller set are replaced by the single current
            // ride type.
            if (AppConfig.AppSku == AppSku.ORV)
            {
                eventModel.RideTypes = new[] { rideTypeService.CurrentRideType };
            }

            IEnumerable<ImageModel> additionalImages = null;
            ImageModel coverImage = null;
            if (eventModel.Images != null)
            {
                // Downsampled paths are taken from the caller's model here because eventModel is
                // replaced by the service's copy below.
                additionalImages = this.imageService.GetDownsampledImagePaths(eventModel.Images).ToList();
            }

            if (eventModel.CoverImage != null)
            {
                coverImage = this.imageService.GetDownsampledImagePaths(new[] { eventModel.CoverImage }).FirstOrDefault();
            }

            // The service's copy replaces eventModel, so the caller's post id is kept aside and
            // put back before the local save.
            var associatedPostId = eventModel.AssociatedCommunityPostId;
            // The PUT on events/{id} both creates and updates. If it throws, the exception
            // propagates and nothing is stored locally.
            await eventServiceClient.Update(eventModel);
            eventModel = await this.eventServiceClient.Get(eventModel.Guid);
            eventModel.AssociatedCommunityPostId = associatedPostId;
            await eventRepository.Create(eventModel);

            // Cover image goes last, after the additional images, in the list that is downsampled.
            var images = additionalImages?.ToList() ?? new List<ImageModel>();
            if (coverImage != null)
            {
                images.Add(coverImage);
            }

            // The second synchronize runs only when there is at least one image. An event without
            // images makes only the single PUT.
            if (images.Any())
            {
                // invokes PUT /{id} again, but this time will result in logging to CVC.
                // save on image request that always accompanies the event so that
                // the image data will be saved in CVC.
                eventModel.CoverImage = coverImage;
                eventModel.Images = additionalImages;

                // The files are downsampled before the synchronize call that sends the model
                // carrying these images.
                await this.imageService.DownsampleImages(images);

                // By this point the event is already saved remotely and locally. Any sync failure
                // is only logged, and the caller still gets the model.
                try
                {
                    var result =
                        await this.synchronizer.Synchronize<Event>(eventModel, SyncType.CVC);
                    result.ThrowExceptionFor<ContentRejectedException>();
                }
                catch (Exception exception)
                {
                    this.Log().Error(exception, "Failed during synchronize of event.");
                }
            }

            return eventModel;
        }

        /// <summary>
        /// Removes the specified <c><see cref="IEvent"/></c>
        /// </summary>
        /// <param name="eventModel">The event model.</param>
        public async Task DeleteEvent(Event eventModel)
        {
            // A null model is a no-op. Only the local copy is deleted here; no service request is
            // made.
            if (eventModel == null)
            {
                return;
            }
            
            await this.eventRepository.Delete(eventModel.GuidKey);
        }

        /// <summary>
        /// Updates the specified <c><see cref="IEvent"/></c>
        /// </summary>
        /// <returns>The saved event.</returns>
        /// <param name="eventModel">The event.</param>
        public async Task<Event> UpdateEvent(Event eventModel)
        {
            if (eventModel == null)
            {
                throw new ArgumentNullException(nameof(eventModel));
            }

            // Images with a non-empty ImagePath count as new and need downsampling. Images without
            // one are kept as they are.
            var newImages = new List<ImageModel>();
            var additionalImages = eventModel.Images?.ToList();

            if (additionalImages != null)
            {

                var previouslyPersonnedImages = new List<ImageModel>();
                foreach (var image in eventModel.Images)
                {
                    if (!string.IsNullOrEmpty(image.ImagePath))
                    {
                        newImages.Add(image);
                    }
                    else
                    {
                        previouslyPersonnedImages.Add(image);
                    }
                }

                // New images come first, then the others. For example, [A with path, B without, C
                // with path] becomes [A', C', B].
                additionalImages = newImages.Any()
                    ? this.imageService.GetDownsampledImagePaths(newImages).ToList()
                    : new List<ImageModel>();
                additionalImages.AddRange(previouslyPersonnedImages);
            }

            var coverImage = eventModel.CoverImage;
            // Only a cover with a local path is treated as new. Otherwise coverImage keeps its
            // current value untouched.
            if (coverImage?.ImagePath != null)
            {
                coverImage = this.imageService.GetDownsampledImagePaths(new[] { eventModel.CoverImage })
                    .FirstOrDefault();
                newImages.Add(eventModel.CoverImage);
            }

            // The timestamp is set before the PUT so that the service receives it.
            eventModel.LastModifiedDate = SyncTime.UtcNow;
            var associatedPostId = eventModel.AssociatedCommunityPostId;
            await eventServiceClient.Update(eventModel);
            eventModel = await this.eventServiceClient.Get(eventModel.Guid);
            eventModel.AssociatedCommunityPostId = associatedPostId;
            await eventRepository.Upsert(eventModel, false, false);

            var images = additionalImages?.ToList() ?? new List<ImageModel>();
            if (coverImage != null)
            {
                images.Add(coverImage);
            }

            // The second synchronize runs only when a new additional or cover image exists. Edits
            // that keep existing images make only the single PUT.
            if (newImages.Any())
            {
                // invokes PUT /{id} again, but this time will result in logging to CVC.
                // save on image request that always accompanies the event so that
                // the image data will be saved in CVC.
                eventModel.CoverImage = coverImage;
                eventModel.Images = additionalImages;

                // Only the new originals are downsampled; images without a local path are left
                // alone.
                await this.imageService.DownsampleImages(newImages);
                
                try
                {
                    var result =
                        await this.synchronizer.Synchronize<Event>(eventModel, SyncType.CVC);
                    result.ThrowExceptionFor<ContentRejectedException>();
                }
                catch (Exception exception)
                {
                    this.Log().Error(exception, "Failed to synchronize event.");
                }
            }

            return eventModel;
        }

        /// <summary>
        /// Synchronizes a single <c><see cref="IEvent"/></c> with the service.
        /// </summary>
        /// <returns></returns>
        public async Task SynchronizeEvent(Guid id)
        {
            await this.synchronizer.Synchronize<Event>(id, SyncType.CVC);
        }
        
        /// <summary>
        /// Loads a list of <c><see cref="IEvent"/></c> for the athlete from the service.
        /// </summary>
        /// <returns>The list of events.</returns>
        public async Task SynchronizeEvents()
        {
            await this.synchronizer.Synchronize<Event>(SyncType.CVC);
        }

        /// <summary>
        /// Gets a list of public events.
        /// </summary>
        /// <returns>A list of a athletes public visible events.</returns>
        public async Task<IEnumerable<Event>> GetPublicEvents(GeoCoordinate position, Distance searchDistance, string searchString = "", int maxResults = 20)
        {
            // The service takes the radius in meters, so Distance is converted here.
            var events = await this.eventServiceClient.GetPublicEvents(position, searchDistance.Meters, searchString, maxResults);
            return events ?? new List<Event>();
        }

        /// <summary>
        /// Gets a list of public events.
        /// </summary>
        /// <returns>A list of a athletes public visible events.</returns>
        public async Task<IEnumerable<Event>> GetPublicEvents(string searchString = "", int maxResults = 20)
        {
            var events = await this.eventServiceClient.GetPublicEvents(searchString, maxResults);
            return events ?? new List<Event>();
        }

        public async Task<CollectionContents> GetEventContent(Event eventModel)
        {
            CollectionContents content = null;
            // A null event yields empty contents without any request.
            if (eventModel == null)
                return new CollectionContents();
            try
            {
                // Only public events force an access token on this request.
                content = await this.eventServiceClient.GetEventContent(eventModel.Visibility == EventVisibility.Public, eventModel.Guid);
            }
            catch (Exception ex)
            {
                // Failures are logged as a warning and the caller gets empty contents. A failed
                // request looks the same as an event with no content.
                this.Log().Warn("Failed to retrieve event. " + ex.Message);
            }

            return content ?? new CollectionContents();
        }

        public async Task<CollectionContents> GetEventCollectionContent(Guid eventGuid, Guid collectionGuid)
        {
            // Unlike GetEventContent, request and status errors propagate to the caller here.
            var content = await this.eventServiceClient.GetEventCollectionContent(eventGuid, collectionGuid);
            return content ?? new CollectionContents();
        }
    }
}
