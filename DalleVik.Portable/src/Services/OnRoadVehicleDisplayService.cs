/*
 * Configures the base display service for on-road vehicles: one Dortabex on-road 2018 adapter, one
 * Polaris adapter, and synchronizers for waypoints and V2 planned rides only. On top of that it
 * runs a repeating timer. Each tick reads the current location once, then asks the base class for
 * gauge data for every VIN that an adapter reports. When a VIN matches a vehicle in the garage,
 * the data is stamped with the location, attached to that vehicle and posted through the vehicle
 * data service.
 */
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Ivi;
using DalleVik.Portable.Ivi.Dortabex.OnRoad2018;
using DalleVik.Portable.Ivi.Polaris;
using DalleVik.Portable.Models;
using Splat;
using Timer = System.Timers.Timer;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// On-road variant: Dortabex on-road 2018 and Polaris displays. Every 10 seconds it reads
    /// gauge data from connected vehicles and posts it with the current location.
    /// </summary>
    public class OnRoadVehicleDisplayService : VehicleDisplayService, IEnableLogger
    {
        private readonly IGarageService garageService;
        private readonly IVehicleDataService vehicleDataService;
        private readonly ILocationService locationService;
        /// <summary>
        /// Ten seconds, expressed in milliseconds because System.Timers.Timer takes its interval in
        /// milliseconds.
        /// </summary>
        private const int VehicleDataReadMilliseconds = 10 * 1000;
        /// <summary>
        /// Created and started from the constructor, so polling begins as soon as the service is
        /// built.
        /// </summary>
        private Timer dortabexReadTimer;
        
        public OnRoadVehicleDisplayService(
            IDortabexOnRoad2018IviAdapter dortabexOnRoadHandler,
            IPolarisIviAdapter polarisHandler,
            IIviSynchronizer<Waypoint> waypointIviSynchronizer,
            IIviSynchronizer<Models.V2.PlannedRide> plannedRideIviSynchronizer,
            IAuthenticationService authenticationService,
            IBackgroundService backgroundService,
            ILocalyticsBluetoothLogService vehicleDisplayServiceHelper,
            IAddNewVehicleWizard newVehicleWizard,
            IGarageService garageService,
            IEventHub eventHub,
            IVehicleDataService vehicleDataService,
            ILocationService locationService)
            : base(
                new IIviAdapter[] {dortabexOnRoadHandler, polarisHandler},
                new IIviSynchronizer[] {waypointIviSynchronizer, plannedRideIviSynchronizer},
                eventHub,
                authenticationService,
                backgroundService,
                vehicleDisplayServiceHelper,
                newVehicleWizard)
        {
            this.garageService = garageService;
            this.vehicleDataService = vehicleDataService;
            this.locationService = locationService;

            // The fields above are assigned first because the timer callback reads them on every
            // tick.
            StartDortabexDataReadTimer();
        }
        private void StartDortabexDataReadTimer()
        {
            dortabexReadTimer = new Timer(VehicleDataReadMilliseconds);
            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default.
            // It does not wait for the async handler to finish, so a slow pass does not hold back
            // the next tick.
            dortabexReadTimer.Elapsed += async (sender, e) => await TimerLoopVehicleData();
            dortabexReadTimer.Start();
        }
        
        /// <summary>
        /// One polling pass. The location is read once and shared by every VIN in the pass.
        /// </summary>
        private async Task TimerLoopVehicleData()
        {
            // Stays null when the location service reports no valid current location.
            ILatLon location = null;
            if(locationService.HasValidCurrentLocation())
            {
                location = locationService.GetCurrentLocation();
            }
            
            foreach (var vin in ConnectedVins())
            {
                try
                {
                    var vehicleData = await GetVehicleData(vin);
                    if (vehicleData != null)
                    {
                        // Uses whatever location was read above, which is null when there was no
                        // valid fix.
                        vehicleData.Location = new Position(location);

                        // Store vehicle data if there is one corresponding to this VIN.
                        var matchingVehicle = garageService.GarageMembers.OfType<Vehicle>()?.FirstOrDefault(v => v.Vin == vin);
                        // A VIN with no matching garage vehicle is dropped: it gets no local
                        // assignment and no post.
                        if (matchingVehicle != null)
                        {
                            // The in-memory vehicle is updated before the post, so it keeps the
                            // new data even if the post throws.
                            matchingVehicle.VehicleData = vehicleData;
                            await vehicleDataService.Post(matchingVehicle.Guid, matchingVehicle.Vin, vehicleData);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // A failure for one VIN is logged, and the loop moves on to the remaining
                    // VINs.
                    this.Log().Info(e, "Could not fetch vehicld data: ");
                }
            }
        }

    }
}
