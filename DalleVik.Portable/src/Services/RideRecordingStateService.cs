/*
 * Keeps one list of rides in progress and tracks which one is selected. The list merges the
 * locally recorded ride with rides reported by connected vehicles. Changes from the recording
 * service and from the connected-vehicle service both lead into RefreshCurrentRides, which runs
 * one call at a time under a SafeMutex and then reconciles the selection. Pause, resume and stop
 * commands are routed by the selected ride's type: connected rides go to the vehicle service, and
 * anything else goes to the local recording service. Selection changes raise property
 * notifications and then the SelectedCurrentRideChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using System.ComponentModel;
using Acr.UserDialogs;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Models;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Exceptions;
using Splat;

namespace DalleVik.Portable.Services
{
    public class RideRecordingStateService : BindableBase, IRideRecordingStateService, IEnableLogger
    {
        private readonly IRideRecordingService rideRecordingService;
        private readonly IConnectedVehicleCurrentRidesService connectedVehicleCurrentRidesService;
        private readonly IMainMapController mapController;

        /// <summary>
        /// Remembers the last VIN passed to SelectRideByVin, so a later refresh can select that
        /// ride once it appears; it is cleared only by ClearSelectedRide when no recording is
        /// running.
        /// </summary>
        private string selectedVin;
        private RideRecording selectedCurrentRide;
        private bool areConnectedVehiclesAvailable;
        private string userPreferredUnits;

        /// <summary>
        /// Created up front and replaced only if a refresh finds it null; refreshes update its
        /// contents in place, so anything bound to CurrentRides keeps the same instance.
        /// </summary>
        private ObservableCollectionEx<RideRecording> currentRides = new ObservableCollectionEx<RideRecording>();

        /// <summary>
        /// Passed to ReplaceAndPreserveEqualItems on each refresh to decide which rides already in
        /// the list count as the same ride.
        /// </summary>
        private RideRecordingEqualityComparer rideRecordingEqualityComparer = new RideRecordingEqualityComparer();

        /// <summary>
        /// Serializes RefreshCurrentRides, which can be started by the constructor and by both
        /// change handlers at overlapping times.
        /// </summary>
        private SafeMutex safeMutex = new SafeMutex();

        public RideRecordingStateService(
            IRideRecordingService rideRecordingService,
            IConnectedVehicleCurrentRidesService connectedVehicleCurrentRidesService,
            IMainMapController mapController,
            INavigationService navigationService,
            IConnectedVehicleCurrentRidesServiceClient connectedVehicleCurrentRidesServiceClient,
            IUserDialogs userDialogs)
        {
            this.rideRecordingService = rideRecordingService;
            // The handler is attached before ActiveRide is read below, so any active-ride change
            // after this line triggers a refresh through RideRecordingService_PropertyChanged.
            this.rideRecordingService.PropertyChanged += RideRecordingService_PropertyChanged;
            if (this.rideRecordingService.ActiveRide != null)
            {
                // This runs the full setter, including the repair check, before the other
                // dependencies are assigned; the setter only touches rideRecordingService.
                SelectedCurrentRide = this.rideRecordingService.ActiveRide;
            }

            this.connectedVehicleCurrentRidesService = connectedVehicleCurrentRidesService;
            this.connectedVehicleCurrentRidesService.ActiveRidesChanged += ConnectedVehicleCurrentRidesService_ActiveRidesChanged;
            this.mapController = mapController;

            // Not awaited, so CurrentRides may still be empty when the constructor returns.
            RefreshCurrentRides().Forget();
        }

        /// <summary>
        /// Gets the active recordings
        /// </summary>
        /// <returns>The active recordings.</returns>
        public ObservableCollectionEx<RideRecording> CurrentRides
        {
            get { return currentRides; }
            private set
            {
                if (Equals(CurrentRides, value))
                {
                    return;
                }
                currentRides = value;
                RaisePropertyChanged(nameof(CurrentRides));
            }
        }

        public RideRecording SelectedCurrentRide
        {
            get { return selectedCurrentRide; }
            set
            {
                if (Equals(selectedCurrentRide, value))
                {
                    return;
                }
                selectedCurrentRide = value;

                // Dependent properties are announced before SelectedCurrentRide itself, and the
                // event at the end fires after all notifications.
                RaisePropertyChanged(nameof(IsShortRide));
                RaisePropertyChanged(nameof(ActiveRecordingDeviceType));
                RaisePropertyChanged(nameof(SelectedCurrentRide));

                // Repair is considered only for a non-connected ride whose name contains
                // StringResources.CurrentText while the local service reports no recording in
                // progress.
                if (selectedCurrentRide != null && selectedCurrentRide.Name?.Contains(StringResources.CurrentText) == true &&
                    selectedCurrentRide is ConnectedRideRecording == false && rideRecordingService.IsRecording == false)
                {
                    // if this is a missing recording, repair the service's internal state
                    // if the app was recently reinstalled and there was an ongoing recording,
                    // it will ve returned as a CurrentRide but the recording service won't have its local or
                    // remote state saved.

                    if (rideRecordingService.ActiveRide == null || string.IsNullOrEmpty(rideRecordingService.ActiveRide.Name))
                    {
                        rideRecordingService.RepairAbortedRecording(selectedCurrentRide.Guid, false);
                    }
                }

                // Subscribers receive the new value, which is null when the selection is cleared.
                SelectedCurrentRideChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Gets the type of the active recording device, if any
        /// </summary>
        /// <value>The type of the active recording device.</value>
        public DeviceType? ActiveRecordingDeviceType => SelectedCurrentRide?.DeviceType;

        /// <summary>
        /// Read straight from the recording service; RideRecordingService_PropertyChanged re-raises
        /// this property when the service's IsPaused changes.
        /// </summary>
        public bool IsPaused => rideRecordingService.IsPaused;

        public bool IsShortRide
        {
            get
            {
                // Both branches use a half-mile threshold (0.5 mi = 0.804672 km), chosen by
                // User.StaticUseMetricUnits, which RiderProfileServiceClient sets when it saves a
                // profile. With no selection the lifted comparison null < 0.5 yields false, so no
                // selection never counts as a short ride.
                if (User.StaticUseMetricUnits)
                {
                    return SelectedCurrentRide?.ActiveLength.Kilometers < .804672;
                }
                else
                {
                    return SelectedCurrentRide?.ActiveLength.Miles < .5;
                }
            }
            set
            {
                if (IsShortRide == value)
                {
                    return;
                }
                IsShortRide = value;
                RaisePropertyChanged(nameof(IsShortRide));
            }
        }

        public bool AreConnectedVehiclesAvailable
        {
            get
            {
                return areConnectedVehiclesAvailable;
            }

            set
            {
                if(areConnectedVehiclesAvailable == value)
                {
                    return;
                }

                areConnectedVehiclesAvailable = value;
                RaisePropertyChanged(nameof(AreConnectedVehiclesAvailable));
            }
        }

        public string UserPreferredUnits
        {
            get
            {
                return userPreferredUnits;
            }

            set
            {
                if (string.Equals(userPreferredUnits, value))
                {
                    return;
                }

                userPreferredUnits = value;
                RaisePropertyChanged(nameof(UserPreferredUnits));
            }
        }

        public event EventHandler<RideRecording> SelectedCurrentRideChanged;

        /// <summary>
        /// Only local rides are paused here; a connected selection is ignored, while a null
        /// selection is not a ConnectedRideRecording and so pauses the local service.
        /// </summary>
        public async Task PauseRecordingSelectedCurrentRide()
        {
            if (!(SelectedCurrentRide is ConnectedRideRecording))
            {
                await rideRecordingService.PauseRecording();
            }
        }

        /// <summary>
        /// Same routing as pausing: a connected selection does nothing, and no selection resumes
        /// the local service.
        /// </summary>
        public async Task ResumeRecordingSelectedCurrentRide()
        {
            if (!(SelectedCurrentRide is ConnectedRideRecording))
            {
                await rideRecordingService.ResumeRecording();
            }
        }

        /// <summary>
        /// Connected rides are completed by VIN on the vehicle service; anything else, including no
        /// selection, stops the local recording. The selection is cleared only if the awaited call
        /// returns without throwing.
        /// </summary>
        public async Task StopOrSaveSelectedCurrentRide()
        {
            if (SelectedCurrentRide is ConnectedRideRecording)
            {
                await connectedVehicleCurrentRidesService.CompleteRide(SelectedCurrentRide.Vin);
            }
            else
            {
                await rideRecordingService.StopRecording();
            }
            
            SelectedCurrentRide = null;
        }

        public async Task StopLocalRideRecording()
        {
            // Reference comparison: the selection is dropped before stopping only when it is the
            // local active ride, so a selected connected ride stays selected.
            if (rideRecordingService.ActiveRide == SelectedCurrentRide)
            {
                SelectedCurrentRide = null;
            }
            
            await rideRecordingService.StopRecording();
        }

        /// <summary>
        /// If no current ride has this VIN the selection is left as it is, but the VIN is still
        /// stored so RefreshCurrentRides can select the ride once it appears and nothing else is
        /// selected. The first match wins.
        /// </summary>
        public void SelectRideByVin(string vin)
        {
            var ride = this.CurrentRides.FirstOrDefault(r => r.Vin == vin);
            if (ride != null)
            {
                SelectedCurrentRide = ride;
            }

            selectedVin = vin;
        }

        public async Task ClearSelectedRide()
        {
            // While a local recording runs, clearing returns the selection to that ride and
            // recenters the map on the user instead of leaving nothing selected.
            if (rideRecordingService.IsRecording)
            {
                this.SelectedCurrentRide = rideRecordingService.ActiveRide;
                try
                {
                    // Only these two exception types are swallowed; any other failure from
                    // LocateUser reaches the caller after the selection has already changed.
                    await mapController.LocateUser();
                }
                catch (UserReadyException)
                {
                    // Nevermind - the user isn't even here.
                }
                catch (PermissionDeniedException)
                {
                    // Nevermind
                }
            }
            else
            {
                this.SelectedCurrentRide = null;
                // Dropping the stored VIN stops the next refresh from reselecting that vehicle's
                // ride.
                this.selectedVin = null;
            }
        }
        public Task<bool> ShouldPromptToKeepPhoneUnpluggedDuringRideTracking()
        {
            return rideRecordingService.ShouldPromptToKeepPhoneUnpluggedDuringRideTracking();
        }

        /// <summary>
        /// Builds the list from both sources: the local active ride first, then every ride the
        /// connected-vehicle service reports. A null or empty connected list adds nothing.
        /// Afterwards a pending VIN is honored, and a selection no longer in the list is cleared.
        /// </summary>
        private async Task RefreshCurrentRides()
        {
            var isLocked = false;
            try
            {
                // isLocked records whether the mutex was taken, so the finally block releases it
                // only in that case.
                isLocked = await safeMutex.WaitAsync();
                if (CurrentRides == null)
                {
                    CurrentRides = new ObservableCollectionEx<RideRecording>();
                }

                var newItems = new List<RideRecording>();
                if (rideRecordingService.ActiveRide != null)
                {
                    newItems.Add(rideRecordingService.ActiveRide);
                }

                if (connectedVehicleCurrentRidesService.ActiveRides?.Any() == true)
                {
                    newItems.AddRange(connectedVehicleCurrentRidesService.ActiveRides);
                }
                // Items are merged using the ride comparer instead of swapping the collection, so
                // the CurrentRides instance stays the same.
                CurrentRides.ReplaceAndPreserveEqualItems(newItems, rideRecordingEqualityComparer);

                if (!string.IsNullOrEmpty(selectedVin) && SelectedCurrentRide == null)
                {
                    SelectRideByVin(selectedVin);
                }
                // Contains uses the default equality for RideRecording, not
                // rideRecordingEqualityComparer.
                if (SelectedCurrentRide != null && !CurrentRides.Contains(SelectedCurrentRide))
                {
                    SelectedCurrentRide = null;
                }

                return;
            }
            catch (SafeMutexDeadlockException e)
            {
                // A deadlock reported by SafeMutex abandons this refresh; the list and selection
                // stay as they were until the next change event.
                System.Console.WriteLine($"[SafeMutex] Deadlock encountered refreshing current rides; will exit.  {e}");
                return;
            }
            finally
            {
                if (isLocked)
                {
                    safeMutex.Release();
                }
            }

        }

        /// <summary>
        /// This is async void because it is an event handler. The ActiveRide branch awaits the
        /// refresh before selecting, so the new ride is already in CurrentRides when it becomes
        /// selected, and a null ActiveRide clears the selection.
        /// </summary>
        private async void RideRecordingService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IRideRecordingService.ActiveRide))
            {
                await RefreshCurrentRides();

                SelectedCurrentRide = rideRecordingService.ActiveRide;
            }
            else if (e.PropertyName == nameof(IRideRecordingService.IsRecording))
            {
                // A stopped local recording clears the selection whatever is selected, a connected
                // ride included.
                if (rideRecordingService.IsRecording == false)
                {
                    SelectedCurrentRide = null;
                }

                RaisePropertyChanged(nameof(ActiveRecordingDeviceType));
            }
            else if (e.PropertyName == nameof(IRideRecordingService.IsPaused))
            {
                RaisePropertyChanged(nameof(IsPaused));
            }
        }

        /// <summary>
        /// The list argument is ignored; RefreshCurrentRides reads ActiveRides from the service
        /// itself.
        /// </summary>
        private async void ConnectedVehicleCurrentRidesService_ActiveRidesChanged(
            object sender,
            List<ConnectedRideRecording> e)
        {
            await RefreshCurrentRides();
        }
    }
}
