/*
 * Ride entity contract over RideRecordings, an observable collection, together with a RidesChanged
 * event. Get and GetRide include and validate positions by default. GetIsRecording and GetIsPaused
 * answer synchronously, while StartRecording and StopRecording are async.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IRideService : IEntityService
    {
        event EventHandler RidesChanged;
        ObservableCollection<RideRecording> RideRecordings { get; }

        /// <summary>
        /// updateLocalRide defaults to false, and the call returns the updated RideRecording.
        /// </summary>
        Task<RideRecording> AddImagesToRide(RideRecording rideToUpdate, List<ImageModel> images, bool updateLocalRide = false);
        Task CreateRide(RideRecording ride);
        Task DeleteRide(RideRecording ride);
        Task<IEnumerable<RideRecording>> Get(bool shouldIncludeActiveRide = false, bool shouldIncludePositions = true, bool shouldValidatePositions = true);
        bool GetIsRecording();
        bool GetIsPaused();
        Task<RideRecording> GetRide(string guidKey, bool shouldIncludePositions = true, bool shouldValidatePositions = true);
        /// <summary>
        /// When omitted, maxItems is -1 and positions are included.
        /// </summary>
        Task<IEnumerable<RideRecording>> GetRecentRides(int maxItems = -1, bool shouldIncludePositions = true);
        Task StartRecording();
        Task StopRecording();
        Task<RideRecording> GetInProgressRecording();
        Task UpdateRide(RideRecording ride, bool setLastModifiedDate = true);
        Task<RideRecording> GenerateFlyByUrl(Guid rideGuid);
    }
}
