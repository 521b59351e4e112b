/*
 * Synchronizes finished ride recordings between the local repository and the remote ride service
 * by giving the synchronizer base class the local and remote ride lists and the two update steps.
 * Remote rides arrive bundled with their position details, and those bundles are kept in a field
 * so the local update can match each ride to its details by Guid. Rides going out are bundled with
 * position details read from the repository before they are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Sync
{
    public class RideSynchronizer : SynchronizerBase<RideRecording>, IEnableLogger
    {
        IRideServiceClient rideServiceClient;
        RideRecordingRepository rideRepository;
        IEnumerable<RideRecordingWithPositionDetails> remoteRideInfos;
        
        public RideSynchronizer (RideRecordingRepository rideRepository, IRideServiceClient rideServiceClient)
        {
            this.rideRepository = rideRepository;
            this.rideServiceClient = rideServiceClient;
        }
        
        protected async override Task<IEnumerable<RideRecording>> GetLocalModels ()
        {
            var result = await rideRepository.GetAll (true);
            // Only rides with a stop time are included, so a recording still in progress is left
            // out.
            return result.Where (r => r.StopTime != null);
        }
        
        protected async override Task<IEnumerable<RideRecording>> GetRemoteModels ()
        {
            // Kept for UpdateLocalModels, which reads this field, so that step depends on this
            // method having run first.
            remoteRideInfos = await rideServiceClient.Get ().ConfigureAwait (false);
            return remoteRideInfos.Select (ri => ri.RideRecording);
        }
        
        protected async override Task UpdateLocalModels ()
        {
            foreach (var ride in LocalsToPersist) {
                var remoteRideInfo = remoteRideInfos.FirstOrDefault (ri => ri.RideRecording.Guid == ride.Guid);
                await rideRepository.AddOrUpdateRemoteRide (ride, remoteRideInfo.PositionDetails);
            }
        }
        
        protected async override Task UpdateRemoteModels ()
        {
            foreach (var ride in RemotesToCreate) {
                var positionDetails = await rideRepository.GetPositionDetails (ride);
                await rideServiceClient.Save (new RideRecordingWithPositionDetails (ride, positionDetails)).ConfigureAwait (false);
            }
            
            foreach (var ride in RemotesToUpdate) {
                var positionDetails = await rideRepository.GetPositionDetails (ride);

                // An existing remote ride is replaced by deleting it and then saving it again with
                // its current position details.
                await rideServiceClient.Delete (new RideRecordingWithPositionDetails (ride, positionDetails)).ConfigureAwait (false);
                await rideServiceClient.Save (new RideRecordingWithPositionDetails (ride, positionDetails)).ConfigureAwait (false);
            }
        }
    }
}
