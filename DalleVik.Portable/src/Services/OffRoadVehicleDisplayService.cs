/*
 * Registers the off-road display adapters and the content synchronizers with the shared display
 * service base. The Dortabex 2016, Dortabex 2017 and Polaris adapters go in as one ordered list,
 * and four synchronizers go in as another: ride recordings, waypoints, and both planned-ride
 * models. All connection tracking, syncing and garage prompting is inherited from the base
 * service.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Ivi;
using DalleVik.Portable.Ivi.Dortabex.V2016;
using DalleVik.Portable.Ivi.Dortabex.V2017;
using DalleVik.Portable.Ivi.Polaris;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Off-road variant: Dortabex 2016, Dortabex 2017 and Polaris displays, syncing recordings,
    /// waypoints and both planned-ride models.
    /// </summary>
    public class OffRoadVehicleDisplayService : VehicleDisplayService, IEnableLogger
    {
        /// <summary>
        /// Adapter order matters: when the base class needs one connected adapter it takes the
        /// first connected match in this list. So with both Dortabex units connected, the 2016
        /// adapter is chosen. The base picks the first synchronizer of the requested model type, so
        /// the legacy and V2 PlannedRide synchronizers never compete with each other.
        /// </summary>
        public OffRoadVehicleDisplayService(
            IDortabex2017IviAdapter dortabex2017Handler,
            IDortabex2016IviAdapter dortabex2016Handler,
            IPolarisIviAdapter polarisHandler,
            IIviSynchronizer<RideRecording> rideRecordingIviSynchronizer,
            IIviSynchronizer<Waypoint> waypointIviSynchronizer,
            IIviSynchronizer<PlannedRide> plannedRideIviSynchronizer,
            IIviSynchronizer<Models.V2.PlannedRide> v2PlannedRideIviSynchronizer,
            ILocalyticsBluetoothLogService vehicleDisplayServiceHelper,
            IAuthenticationService authenticationService,
            IBackgroundService backgroundService, 
            IAddNewVehicleWizard newVehicleWizard,
            IEventHub eventHub) 
            : base(
                new IIviAdapter[] { dortabex2016Handler, dortabex2017Handler, polarisHandler }, 
                new IIviSynchronizer[] { rideRecordingIviSynchronizer, waypointIviSynchronizer, plannedRideIviSynchronizer, v2PlannedRideIviSynchronizer }, 
                eventHub, 
                authenticationService,
                backgroundService,
                vehicleDisplayServiceHelper, 
                newVehicleWizard)
        {
        }
    }
}
