using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.WorkPoller;
using Splat;
using Xamarin.Forms;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Common.Events;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    /// <summary>
    /// Connected Vehicle Current Rides Service.
    /// </summary>
    public class ConnectedVehicleCurrentRidesService : IEnableLogger, IConnectedVehicleCurrentRidesService
    {
        #region Constants
        /// <summary>
        /// The AlbeTia Current Rides Service key.
        /// </summary>
        public const string ConnectedVehicleCurrentRidesServiceKey = "ConnectedVehicleCurrentRidesServiceKey";

        /// <summary>
        /// The AlbeTia Current Rides Service key used for passive polling.
        /// </summary>
        public const string ConnectedVehicleCurrentRidesPassiveServiceKey = "ConnectedVehicleCurrentRidesPassiveServiceKey";
        #endregion

        #region Debugging
        #pragma warning disable IDE0044 // Add readonly modifier
        #pragma warning disable IDE0052 // Remove unread private members
        #pragma warning disable IDE0060 // Remove unused parameter

        private bool showDebugInfo = false;

        #pragma warning restore IDE0060 // Remove unused parameter
        #pragma warning restore IDE0052 // Remove unread private members
        #pragma warning restore IDE0044 // Add readonly modifier
        #endregion

        #region Properties
        /// <summary>
        /// What the Current Rides service is evaluating whether or not the
        /// user has vehicles with permissions and settings turned on; null means
        /// we haven't checked it yet.
        /// </summary>
        protected bool? hasVehiclesWithPermissionAndSettingsTurnedOn;

        /// <summary>
        /// The current poller frequency.
        /// This gets initialized to an empty poller frequency to
        /// indicate that we haven't tried to actually register a provider
        /// against the IWorkPoller service yet.
        /// </summary>
        private PollerFrequencyValue currentPollerFrequency = PollerFrequencyValue.Empty;

        /// <summary>
        /// Gets the AlbeTia Current Rides Service Client.
        /// </summary>
        private readonly IConnectedVehicleCurrentRidesServiceClient connectedVehicleCurrentRidesServiceClient;

        /// <summary>
        /// Gets the connected vehicle service.
        /// </summary>
        private readonly IConnectedVehicleService connectedVehicleService;

        /// <summary>
        /// Gets the work poller.
        /// </summary>
        private readonly IWorkPoller workPoller;

        /// <summary>
        /// Gets the feature service.
        /// </summary>
        private readonly IFeatureService featureService;

        /// <summary>
        /// Gets the authentication service.
        /// </summary>
        private readonly IAuthenticationService authenticationService;

        /// <summary>
        /// The vehicle settings service.
        /// </summary>
        private readonly IVehicleSettingsService vehicleSettingsService;

        /// <summary>
        /// The event hub.
        /// </summary>
        private readonly IEventHub eventHub;

        /// <summary>
        /// The thread invocation helper.
        /// </summary>
        private readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// The AlbeTia Current Rides Service provider.
        /// </summary>
        public WorkPollProvider ConnectedVehicleCurrentRidesServiceProvider { get; protected set; }

        /// <summary>
        /// Gets or sets the current poller frequency.
        /// </summary>
        public PollerFrequencyValue CurrentPollerFrequency
        {
            get => currentPollerFrequency;
            set
            {
                // Setting the same value again neither re-registers nor unregisters the provider.
                if (value == currentPollerFrequency)
                {
                    return;
                }

                currentPollerFrequency = value;
                // Only Active and Passive register. Any other value, including Empty, unregisters.
                if (currentPollerFrequency == PollerFrequencyValue.Active || 
                    currentPollerFrequency == PollerFrequencyValue.Passive)
                {
                    RegisterWorkPollProvider(currentPollerFrequency);
                }
                else
                {
                    UnregisterWorkPollProvider();
                }
            }
        }

        /// <summary>
        /// The active recorded rides.
        /// </summary>
        public List<ConnectedRideRecording> ActiveRides { get; private set; } = new List<ConnectedRideRecording>();

        /// <summary>
        /// Gets the safe mutex.
        /// </summary>
        private SafeMutex safeMutex = new SafeMutex();

        /// <summary>
        /// The event that's fired when the active rides have changed.
        /// </summary>
        public event EventHandler<List<ConnectedRideRecording>> ActiveRidesChanged;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedVehicleCurrentRidesService"/> class.
        /// </summary>
        /// <param name="connectedVehicleCurrentRidesServiceClient">AlbeTia Current Rides Service Client.</param>
        /// <param name="connectedVehicleService">Connected vehicle service.</param>
        /// <param name="workPoller">Work poller.</param>
        /// <param name="featureService">Feature service.</param>
        /// <param name="authenticationService">Authentication service.</param>
        public ConnectedVehicleCurrentRidesService(IConnectedVehicleCurrentRidesServiceClient connectedVehicleCurrentRidesServiceClient, 
            IConnectedVehicleService connectedVehicleService,
            IWorkPoller workPoller,
            IFeatureService featureService,
            IAuthenticationService authenticationService,
            IVehicleSettingsService vehicleSettingsService,
            IEventHub eventHub,
            IThreadInvocationHelper threadHelper)
        {
            this.connectedVehicleCurrentRidesServiceClient = connectedVehicleCurrentRidesServiceClient;
            this.connectedVehicleService = connectedVehicleService;
            this.workPoller = workPoller;
            this.featureService = featureService;
            this.authenticationService = authenticationService;
            this.vehicleSettingsService = vehicleSettingsService;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Complete ride.
        /// </summary>
        /// <returns>Complete.</returns>
        public async Task<bool> CompleteRide(string vin)
        {
            // The local list and listeners change before the server call. They stay changed even
            // if the call throws or returns false.
            if (ActiveRides != null && ActiveRides.Any())
            {
                ActiveRides.RemoveAll(c => c.Vin == vin);
                ActiveRidesChanged?.Invoke(this, ActiveRides);
            }

            return await this.connectedVehicleCurrentRidesServiceClient.CompleteRide(vin);
        }

        /// <summary>
        /// Registers the work poll provider.
        /// </summary>
        /// <param name="pollerFrequency">Poller frequency value.</param>
        protected void RegisterWorkPollProvider(PollerFrequencyValue pollerFrequency)
        {
            // One provider is built and reused for every frequency, so its Id stays stable for the
            // registration checks below.
            if (ConnectedVehicleCurrentRidesServiceProvider == null)
            {
                // We want to key off of whether or not the "Ride Recording+" feature is enabled
                // to determine if we want to start polling for connected vehicles
                Func<Task<bool>> customCheck = () =>
                {
                    // The lambda reads the feature flag each time it runs, not once at
                    // registration.
                    bool rideRecordingPlusEnabled = true;

                    if (featureService.IsRideRecordingPlusEnabled() == false)
                    {
                        rideRecordingPlusEnabled = false;
                    }

                    return Task.FromResult(rideRecordingPlusEnabled);
                };

                // The app-state flags are combined bitwise into a single value.
                ConnectedVehicleCurrentRidesServiceProvider = new WorkPollProvider(
                    ConnectedVehicleCurrentRidesServiceKey,
                    CheckForConnectedRides,
                    PollerAppStateValue.AppFocused | PollerAppStateValue.AppPaused | PollerAppStateValue.UserAuthenticated |
                    PollerAppStateValue.HasNetworkConnectivity,
                    customCheck
                    );
            }

            //We only want to register work poll providers for the passive frequency if it's  not already registered at this point
            if (!workPoller.HasRegisteredWorkFor(pollerFrequency, ConnectedVehicleCurrentRidesServiceProvider.Id))
            {
                // Register our provider as starting the timer.
                workPoller.RegisterWorkPollProvider(ConnectedVehicleCurrentRidesServiceProvider, pollerFrequency, true);
            }
        }

        /// <summary>
        /// Unregisters the work poll provider.
        /// </summary>
        protected void UnregisterWorkPollProvider()
        {
            if (ConnectedVehicleCurrentRidesServiceProvider != null)
            {
                // The provider object is kept so a later registration can reuse it.
                workPoller.UnregisterWorkPollProvider(ConnectedVehicleCurrentRidesServiceProvider.Id);
            }
        }

        /// <summary>
        /// Check for connected rides.
        /// </summary>
        /// <returns>The connected rides.</returns>
        protected async Task CheckForConnectedRides()
        {
            // Declared outside the try so the catch can log the Vins gathered before a failure.
            var vinsToCheck = new List<Tuple<string, DateTime?>>();

            // Set only when the wait succeeds, so finally releases a mutex this call actually
            // holds. A deadlock exception leaves it false.
            bool locked = false;
            try
            {
                //Ensure that we only query for one set of our connected ride data at a time
                locked = await safeMutex.WaitAsync();

                IEnumerable<Vehicle> connectedVehiclesWithPermission  = await this.connectedVehicleService.GetConnectedVehiclesWithPermission("view_location", true);

                //Make sure we don't finish up and call ClearRides() if we never got to evaluate the entire thing
                if (!this.authenticationService.IsUserAuthenticated 
                    || connectedVehiclesWithPermission?.Any() == false)
                {
                    this.hasVehiclesWithPermissionAndSettingsTurnedOn = false;
                    return;
                }

                bool hasChanged = false;
                
                var vins = connectedVehiclesWithPermission.Select(v => v.Vin);
                IEnumerable<VehicleSettings> vehicleSettingsEnumerable = await this.vehicleSettingsService.GetVehicleRideSettings(vins, true);
                // Null means no qualifying vehicle has been found yet. The first vehicle with both
                // settings on sets it to true, and anything still null after the loop becomes
                // false.
                this.hasVehiclesWithPermissionAndSettingsTurnedOn = null;

                //Work out which vehicles to check for current rides
                foreach (var vehicleSettings in vehicleSettingsEnumerable)
                {
                    // A Vin has at most one active ride, because rides are only added when none
                    // exists or after the old one is removed.
                    var ride = this.ActiveRides.FirstOrDefault(r => r.Vin == vehicleSettings.Vin);

                    if (vehicleSettings.AutomaticRideTracking == true &&
                        vehicleSettings.ShowCurrentRideOnMap == true)
                    {
                        //We want to keep checking for this ride, so mark that we do.
                        this.hasVehiclesWithPermissionAndSettingsTurnedOn = true;

                        // A tracked ride sends its last update time, while a vehicle with no
                        // tracked ride sends null.
                        if (ride != null)
                        {
                            vinsToCheck.Add(new Tuple<string, DateTime?>(vehicleSettings.Vin, ride.LastUpdatedDate));
                        }
                        else
                        {
                            vinsToCheck.Add(new Tuple<string, DateTime?>(vehicleSettings.Vin, null));
                        }
                    }
                    else
                    {
                        //We only want to remove a vehicle if we have permission to view location
                        if (ride != null)
                        {
                            // Turning either setting off removes the ride and stops its timer.
                            // Vehicles without location permission never reach this loop.
                            this.ActiveRides.Remove(ride);

                            ride.StopDurationTimer();

                            hasChanged = true;
                        }
                    }
                }

                //We know that we were unable to find a vehicle that can show current rides;
                //set the bool and continue
                if (this.hasVehiclesWithPermissionAndSettingsTurnedOn == null)
                {
                    this.hasVehiclesWithPermissionAndSettingsTurnedOn = false;
                }

                //We only want to pass prior changed dates if we have current rides,
                //otherwise we want to pass null.

                if (vinsToCheck.Any())
                {
                    //Get the relevant active rides
                    var rides = await this.connectedVehicleCurrentRidesServiceClient.Get(vinsToCheck);

                    //Process current rides
                    foreach (var newRide in rides)
                    {
                        var ride = this.ActiveRides.FirstOrDefault(r => r.Vin == newRide.Vin);
                        // When the server gives no color, the profile color defaults to cyan. The
                        // ride's own Color falls back to blue further down.
                        var color = Color.FromHex((newRide?.Color ?? EntityColor.Cyan).ToColorString());

                        if (ride != null)
                        {
                            // NoRide ends the tracked ride and removes it from the list.
                            if (newRide.ResultStatus == ConnectedRideResultStatuses.NoRide)
                            {
                                //Stop watching for this ride, remove from our list, and
                                //mark that we need to update.
                                this.ActiveRides.Remove(ride);
                                ride.StopDurationTimer();

                                hasChanged = true;
                            }
                            else if (newRide.ResultStatus == ConnectedRideResultStatuses.UpdatedRideDetails &&
                                ride.TripId != newRide.TripId)
                            {
                                //There's been a new ride started for this vehicle
                                ride.StopDurationTimer();
                                ActiveRides.Remove(ride);

                                //Add the new ride in place of the old one
                                this.ActiveRides.Add(newRide);
                                newRide.ResetDurationTimer();
                                hasChanged = true;

                                //Update the vehicle name
                                var vehicle = connectedVehiclesWithPermission.First(v => v.Vin == newRide.Vin);

                                newRide.VehicleName = vehicle.Name;
                                newRide.DeviceProfileIcon = GetDeviceProfileIcon(vehicle);
                                newRide.ProfileColor = color;
                                newRide.IsMoving = true;
                                if (newRide.Color is null)
                                {
                                    newRide.Color = EntityColor.Blue;
                                }
                                newRide.DeviceType = DeviceType.Vehicle;
                            }
                            else if (newRide.ResultStatus == ConnectedRideResultStatuses.UpdatedRideDetails)
                            {
                                //Update the existing ride
                                ride.TotalLengthMeters = newRide.TotalLengthMeters;
                                ride.TotalDurationSeconds = newRide.TotalDurationSeconds;
                                ride.AverageSpeed = newRide.AverageSpeed;
                                ride.MaxSpeed = newRide.MaxSpeed;
                                ride.MinElevation = newRide.MinElevation;
                                ride.MaxElevation = newRide.MaxElevation;
                                ride.LastUpdatedDate = newRide.LastUpdatedDate;
                                ride.Heading = newRide.Heading;

                                ride.IsMoving = true;

                                //Update the position details
                                ride.PositionDetails.AddRange(newRide.PositionDetails);

                                // A null color keeps the color already on the ride.
                                if (newRide.Color != null)
                                {
                                    ride.Color = newRide.Color;
                                }

                                ride.ResetDurationTimer();

                                hasChanged = true;
                            }
                            else
                            {
                                // Any other status marks the ride as stopped without setting
                                // hasChanged. On its own it raises no event.
                                ride.IsMoving = false;
                            }
                        }
                        else
                        {
                            // A vehicle with no tracked ride starts one only on
                            // UpdatedRideDetails. Other statuses are ignored.
                            if (newRide.ResultStatus == ConnectedRideResultStatuses.UpdatedRideDetails)
                            {
                                //This is a brand new ride. Start watching it and add it to our list
                                var vehicle = connectedVehiclesWithPermission.First(v => v.Vin == newRide.Vin);
                                newRide.VehicleName = vehicle.Name;
                                newRide.DeviceProfileIcon = GetDeviceProfileIcon(vehicle);
                                newRide.ProfileColor = color;
                                // The display name uses the local sync time at the moment the ride
                                // is first seen.
                                newRide.Name = $"{StringResources.CurrentText}{string.Format(StringResources.RideOnText, SyncTime.Now.ToShortDateFormat())}";
                                newRide.AddRideEvent(RideRecording.RideEvent.Start);
								newRide.DeviceType = DeviceType.Vehicle;
                                newRide.IsRecordingOrPaused = true;
								newRide.ResetDurationTimer();
                                newRide.IsMoving = true;
                                
                                //We should be fine defaulting to these values
                                newRide.RideType = AppConfig.AppSku;
                                newRide.RideSubLabelText = vehicle.Name;

                                if (newRide.Color is null)
                                {
                                    newRide.Color = EntityColor.Blue;
                                }

                                newRide.DeviceType = DeviceType.Vehicle;

                                this.ActiveRides.Add(newRide);

                                hasChanged = true;
                            }
                        }
                    }
                }

                // Listeners get one change event per poll, raised on the main thread and only when
                // the list changed.
                if (hasChanged)
                {
                    await this.threadHelper.InvokeOnMainThreadAsync(() =>
                    {
                        // Listeners receive the live list, not a copy.
                        ActiveRidesChanged?.Invoke(this, this.ActiveRides);

                        //Let listeners know the location of each vehicle with an active ride may have changed
                        foreach (var ride in this.ActiveRides)
                        {
                            // Rides can outlive a vehicle's permission, because the early return
                            // and the settings loop never remove them. FirstOrDefault skips those
                            // rides instead of throwing.
                            var vehicle = connectedVehiclesWithPermission.FirstOrDefault(v => v.Vin == ride.Vin);

                            if (vehicle != null)
                            {
                                this.eventHub.Publish(new VehicleLocationUpdatedMessage(vehicle));
                            }
                        }
                    });
                }
            }
            catch (SafeMutexDeadlockException ex)
            {
                // A deadlock exits without releasing, since locked is still false.
                Console.WriteLine(string.Format("[SafeMutex] Deadlock encountered checking for connected rides; exiting.  {0}", ex));
                return;
            }
            catch (Exception ex)
            {
                // If serialization itself throws here, nothing is logged.
                var vinsToCheckJson = JsonConvert.SerializeObject(vinsToCheck);

                this.Log().Warn(ex, $"Error loading connected rides: {vinsToCheckJson}");
            }
            finally
            {
                if (locked == true)
                {
                    safeMutex.Release();
                }
            }
        }

        /// <summary>
        /// Clears the last set of Current Rides
        /// </summary>
        private void ClearRides()
        {
            ActiveRides.Clear();
            ActiveRidesChanged?.Invoke(this, ActiveRides);
        }

        /// <summary>
        /// Gets the device profile icon.
        /// </summary>
        /// <returns>The device profile icon.</returns>
        private static string GetDeviceProfileIcon(Vehicle vehicle)
        {
            // A null vehicle gets an empty icon.
            if (vehicle is null)
            {
                return string.Empty;
            }

            // Class code wins, then brand, then app SKU. The next source is used only when the
            // previous one is null.
            string result =
                vehicle.ClassCode?.GetDeviceProfileIcon() ??
                vehicle.Brand?.GetDeviceProfileIcon() ??
                vehicle.AppSku.GetDeviceProfileIcon();

            return result;
        }
        #endregion
    }
}
