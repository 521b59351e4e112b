/*
 * Manages ride recordings. It reads and writes them through the local repository, passes recording
 * start, stop and state through to the recording service, and calls the remote client to attach
 * images and to fetch fly-by URLs. Ride lists from Get and GetRecentRides go through GetOnWorker
 * and LoadRidePositions, which attach position logs to each ride and can drop rides whose
 * positions are not a valid set. The constructor subscribes to the event hub, so a finished ride
 * sync or a change away from the authenticated state raises RidesChanged through the thread
 * helper's BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services
{
    public class RideService : IRideService, IEntityService, IEnableLogger
    {
        private readonly IRideServiceClient rideServiceClient;
        private readonly IRideRecordingRepository rideRecordingRepository;
        private readonly IRideRecordingService rideRecordingService;
        private readonly IRepositoryFeed<RideRecording> repositoryFeed;
        private readonly IEventHub eventHub;
        private readonly IThreadInvocationHelper threadHelper;

        private bool showDebugInfo;

        public event EventHandler RidesChanged;

        public RideService(
            IRideServiceClient rideServiceClient,
            IRideRecordingService rideRecordingService,
            IRideRecordingRepository rideRecordingRepository,
            IRepositoryFeed<RideRecording> repositoryFeed,
            IEventHub eventHub,
            IThreadInvocationHelper threadHelper)
        {
            this.rideServiceClient = rideServiceClient;
            this.rideRecordingRepository = rideRecordingRepository;
            this.rideRecordingService = rideRecordingService;
            this.repositoryFeed = repositoryFeed;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;

            // Only completed syncs of the RideRecording model raise RidesChanged; progress
            // messages and syncs of other models are ignored.
            eventHub.SubscribeWithKeepAlive<IndividualSyncStatusMessage>(msg =>
            {
                if (msg.IsCompleted && msg.Model == typeof(RideRecording))
                {
                    threadHelper.BeginInvoke(InvokeRidesChanged);
                }
            });

            // Any new state other than Authenticated raises RidesChanged; becoming authenticated
            // does not.
            eventHub.SubscribeWithKeepAlive<AuthenticationStateChangedMessage>(msg =>
            {
                if (msg.NewAuthenticationState != AuthenticationState.Authenticated)
                {
                    threadHelper.BeginInvoke(InvokeRidesChanged);
                }
            });
        }

        public EntityType EntityType => EntityType.TrackedRide;

        /// <summary>
        /// The server receives the new images' guids followed by the ride's existing image guids,
        /// so it is sent the full list. For example, 2 new images plus 3 existing ones send 5
        /// guids. The server's model is returned whether or not updateLocalRide is set. It is
        /// stored locally only when updateLocalRide is true and the server returned something, and
        /// the store also sets the last-modified date.
        /// </summary>
        public async Task<RideRecording> AddImagesToRide(RideRecording ride, List<ImageModel> images, bool updateLocalRide = false)
        {
            var guidsForImages = images.Select(model => model.Guid).Concat(ride?.Images?.Select(i => i.Guid) ?? Enumerable.Empty<Guid>()).ToList();
            var remoteModel = await rideServiceClient.AddImagesToRideByGuid(ride, guidsForImages).ConfigureAwait(false);
            if (updateLocalRide && remoteModel != null)
            {
                // Local file paths are copied back only when the server returns exactly as many
                // images as were sent. Otherwise the server's image list is replaced by the
                // ride's existing images.
                if (remoteModel?.Images != null && images != null && remoteModel.Images.Count == guidsForImages.Count)
                {
                    foreach (var remoteImage in remoteModel.Images)
                    {
                        // Images are matched by Guid. Server images that match an entry in the
                        // images list take its local paths, and all of them are marked synced. For
                        // example, if 5 come back and 2 are new, only those 2 get local paths, but
                        // all 5 get HasBeenSynced.
                        var localImage = images.FirstOrDefault(img => img.Guid == remoteImage.Guid);
                        if (localImage != null)
                        {
                            remoteImage.CachePath = localImage.CachePath;
                            remoteImage.ImagePath = localImage.ImagePath;
                            remoteImage.ThumbnailPath = localImage.ThumbnailPath;
                        }
                        remoteImage.HasBeenSynced = true;
                    }
                }
                else
                {
                    remoteModel.Images = ride.Images;
                }
                await UpdateRide(remoteModel, true).ConfigureAwait(false);
            }
            return remoteModel;
        }

        public ObservableCollection<RideRecording> RideRecordings => repositoryFeed.Entities;

        public async Task CreateRide(RideRecording ride)
        {
            await rideRecordingRepository.Create(ride);
        }

        public async Task DeleteRide(RideRecording ride)
        {
            // Delete the ride
            await rideRecordingRepository.DeleteRideAndFiles(ride, true);
        }

        /// <summary>
        /// With the default arguments this leaves out the ride being recorded, loads positions, and
        /// drops any ride whose positions fail validation.
        /// </summary>
        public async Task<IEnumerable<RideRecording>> Get(bool shouldIncludeActiveRide = false, bool shouldIncludePositions = true, bool shouldValidatePositions = true)
        {
            return await GetOnWorker(shouldIncludeActiveRide, shouldIncludePositions, shouldValidatePositions);
        }

        public bool GetIsRecording()
        {
            return rideRecordingService.IsRecording;
        }

        public bool GetIsPaused()
        {
            return rideRecordingService.IsPaused;
        }

        /// <summary>
        /// Because the single ride goes through LoadRidePositions, a ride that exists but has an
        /// invalid position set returns null when validation is on.
        /// </summary>
        public async Task<RideRecording> GetRide(string guidKey, bool shouldIncludePositions = true, bool shouldValidatePositions = true)
        {
            var ride = await rideRecordingRepository.Get(guidKey);
            if (ride == null)
            {
                this.Log().Debug("could not find ride recording in repository.");
                return null;
            }
            var rideArray = new RideRecording[] { ride };

            IEnumerable<RideRecording> rides = rideArray;
            if (shouldIncludePositions)
            {
                rides = await LoadRidePositions(rides, shouldValidatePositions);
            }

            return rides.FirstOrDefault();
        }

        public async Task<IEnumerable<PositionDetail>> GetPositionDetails(RideRecording ride)
        {
            return await rideRecordingRepository.GetRidePositionLogs(ride);
        }

        /// <summary>
        /// A maxItems of 0 returns an empty array, and a negative value means no limit. Rides are
        /// first read without positions on a background thread and sorted newest first. Positions
        /// are then loaded only until maxItems valid rides are found, so older rides' logs are not
        /// read. For example, with maxItems 3 and an invalid second ride, logs are read for rides 1
        /// to 4, and rides 1, 3 and 4 are returned.
        /// </summary>
        public async Task<IEnumerable<RideRecording>> GetRecentRides(int maxItems = -1, bool shouldIncludePositions = true)
        {
            if (maxItems == 0)
            {
                return new RideRecording[0];
            }

            var rides = await threadHelper.InvokeOnBackgroundThread(async () => await Get(false, false, true));
            if (rides.IsNullOrEmpty())
            {
                // The result of Get is returned unchanged when IsNullOrEmpty reports it empty.
                return rides;
            }

            // Get in reverse order (new ones first)
            rides = rides.OrderByDescending(ride => ride.CreationDate);
            if (shouldIncludePositions)
            {
                rides = await LoadRidePositions(rides, true, maxItems);
            }

            // Take max rides
            if (maxItems > 0)
            {
                // This limit applies when positions are not loaded; otherwise LoadRidePositions
                // has already stopped at maxItems.
                rides = rides.Take(maxItems);
            }

            // Conform to a list for finalized output
            rides = rides.ToList();

            return rides;
        }

        public async Task StartRecording()
        {
            await rideRecordingService.StartRecording();
        }

        public async Task StopRecording()
        {
            await rideRecordingService.StopRecording();
        }

        /// <summary>
        /// The result is already completed. It is null whenever the recording service reports it is
        /// not recording.
        /// </summary>
        public Task<RideRecording> GetInProgressRecording()
        {
            if (rideRecordingService.IsRecording)
            {
                // We should already have the ride position details included, do not need to retrieve those here
                return Task.FromResult(rideRecordingService.ActiveRide);
            }
            return Task.FromResult<RideRecording>(null);
        }

        public async Task UpdateRide(RideRecording ride, bool setLastModifiedDate = true)
        {
            await rideRecordingRepository.Upsert(ride, setLastModifiedDate, false);
        }

        /// <summary>
        /// Only FlyByUrl is written into the stored ride, found by its guid string, and the
        /// last-modified date is left alone. The ride is then read again so the caller gets the
        /// stored copy with the new URL.
        /// </summary>
        public async Task<RideRecording> GenerateFlyByUrl(Guid rideGuid)
        {
            var url = await rideServiceClient.GetFlyBy(rideGuid);
            await rideRecordingRepository.Upsert(ride =>
            {
                ride.FlyByUrl = url;
            }, rideGuid.ToString(), setLastModifiedDate: false);

            // Update ride after syncing flyby url. This can help share flyby info with activities (since they require flyby url)
            return await rideRecordingRepository.Get(rideGuid.ToString());
        }

        public async Task<Bounds> GetBounds(Guid id)
        {
            var ride = await GetRide(id.ToString());
            // This is null when the ride is missing or, with the default validation, when its
            // positions are invalid.
            return ride?.GetBounds();
        }

        public async Task<ModelBase> GetEntity(Guid id)
        {
            return await GetRide(id.ToString());
        }

        /// <summary>
        /// Any exception is logged instead of thrown. Rides are added to the result in a single
        /// final step, so a failure returns an empty list.
        /// </summary>
        private async Task<IEnumerable<RideRecording>> GetOnWorker(bool shouldIncludeActiveRide = false, bool shouldIncludePositions = true, bool shouldValidatePositions = true)
        {
            var result = new List<RideRecording>();
            try
            {
                // Get rides
                var dbRides = (await rideRecordingRepository.GetAll(false)).ToList();
                if (dbRides.IsNullOrEmpty())
                {
                    return result;
                }

                // Exclude active ride
                if (!shouldIncludeActiveRide && rideRecordingService.IsRecording && rideRecordingService.ActiveRide != null)
                {
                    // The active ride is found by Guid, not by reference, before it is removed
                    // from the list.
                    var activeRideInList = dbRides.FirstOrDefault((a) => a.Guid.Equals(rideRecordingService.ActiveRide.Guid));
                    if (activeRideInList != null)
                    {
                        dbRides.Remove(activeRideInList);
                    }
                }

                // Get the locations as a background task
                if (shouldIncludePositions)
                {
                    result.AddRange(await LoadRidePositions(dbRides, shouldValidatePositions));
                }
                else
                {
                    result.AddRange(dbRides);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to retreive all ride recordings.");
            }

            return result;
        }

        /// <summary>
        /// Positions are read one ride at a time, in the given order. PositionDetails is set on
        /// every ride examined, including rides that are then skipped. maxRides counts only the
        /// rides that are kept.
        /// </summary>
        private async Task<IEnumerable<RideRecording>> LoadRidePositions(IEnumerable<RideRecording> rides, bool shouldValidatePositions = true, int maxRides = -1)
        {
            var ridesWithPositions = new List<RideRecording>();
            foreach (var ride in rides)
            {
                var detailList = await GetPositionDetails(ride);
                ride.PositionDetails = detailList?.ToList();
                // When validation is on, a ride with no position list counts as invalid.
                if (shouldValidatePositions && ride.PositionDetails?.IsValidSet() != true)
                {
                    continue;
                }

                ridesWithPositions.Add(ride);
                if (maxRides > 0 && ridesWithPositions.Count >= maxRides)
                {
                    break;
                }
            }

            return ridesWithPositions;
        }

        private void InvokeRidesChanged()
        {
            // Let subscribers know which types of items are matching the query
            RidesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
