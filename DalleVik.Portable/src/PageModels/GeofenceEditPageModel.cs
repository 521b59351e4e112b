/*
 * Drives a page for creating or editing a geofence (called an area when the area feature is on)
 * and the inside and outside speed limits that go with it for one vehicle. OnNavigatedTo reads the
 * navigation parameter. No parameter starts a new geofence. EditGeofenceArguments loads the
 * geofence, vehicle, youth data and allowed speed range. EditSpeedArguments brings back a speed
 * chosen on the speed editor page. Property setters write straight into the Geofence and
 * YouthGeofenceData objects and mark the page dirty, and SaveCommand persists them only when dirty
 * and valid. Snapshot images are fetched on a background thread and applied back through
 * BeginInvoke, with IsReloadingGeofence hiding the image meanwhile.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Synchronizer2;
using Splat;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class GeofenceEditPageModel : PageModelBase
    {
        private readonly IB1DisplayTypeService b1DisplayTypeService;
        private readonly IFeatureService featureService;
        private IGeofenceService geofenceService;
        private ISynchronizer synchronizer;
        private IThreadInvocationHelper threadHelper;
        private IUserDialogs dialogService;
        private IEventHub eventHub;
        /// <summary>
        /// Commands cached in these fields are created lazily on first access, so each getter
        /// returns the same instance afterwards.
        /// </summary>
        private CommandEx createOrEditGeofenceCommand;
        private CommandEx saveCommand;

        private CommandEx deleteCommand;
        private CommandEx editInsideGeofenceSpeedCommand;
        private CommandEx editOutsideGeofenceSpeedCommand;
        /// <summary>
        /// Picks which title format PageTitle uses; set from the navigation parameter in
        /// OnNavigatedTo.
        /// </summary>
        private bool isCreating;
        /// <summary>
        /// Gates SaveCommand: nothing is persisted unless a setter or the draw command marked the
        /// page dirty.
        /// </summary>
        private bool isDirty;
        private string whatGeofenceIsCalled;

        /// <summary>
        /// Token of the GenerateSnapshotMessage subscription; null means the page is not currently
        /// subscribed.
        /// </summary>
        private object subToken;

        protected object SubToken
        {
            get => subToken;
            private set
            {
                if (Equals(subToken, value))
                    return;

                subToken = value;
                RaisePropertyChanged(nameof(SubToken));
            }
        }

        /// <summary>
        /// The geofence/area wording is chosen once here from the feature flag and is not
        /// recomputed later, so titles and the delete prompt keep it for the page's lifetime.
        /// </summary>
        public GeofenceEditPageModel(IGeofenceService geofenceService, IThreadInvocationHelper threadHelper, IUserDialogs dialogService, IEventHub eventHub, IB1DisplayTypeService b1DisplayTypeService, IFeatureService featureService, ISynchronizer synchronizer)
        {
            this.geofenceService = geofenceService;
            this.threadHelper = threadHelper;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.b1DisplayTypeService = b1DisplayTypeService;
            this.featureService = featureService;
            this.synchronizer = synchronizer;

            whatGeofenceIsCalled = this.featureService.IsAreaFeatureEnabled() ? StringResources.AreaName : StringResources.GeofenceName;
        }

        /// <summary>
        /// Lower bound of the allowed speed range in the user's units; only the
        /// EditGeofenceArguments branch of OnNavigatedTo sets it and the max value and both texts.
        /// </summary>
        int speedLimitMinValue;

        public int SpeedLimitMinValue
        {
            get => speedLimitMinValue;
            set
            {
                if (speedLimitMinValue == value)
                    return;

                speedLimitMinValue = value;
                RaisePropertyChanged(nameof(SpeedLimitMinValue));
            }
        }

        int speedLimitMaxValue;

        public int SpeedLimitMaxValue
        {
            get => speedLimitMaxValue;
            set
            {
                if (speedLimitMaxValue == value)
                    return;

                speedLimitMaxValue = value;
                RaisePropertyChanged(nameof(SpeedLimitMaxValue));
            }
        }

        string speedLimitMinText;

        public string SpeedLimitMinText
        {
            get => speedLimitMinText;
            set
            {
                if (string.Equals(speedLimitMinText, value))
                    return;

                speedLimitMinText = value;
                RaisePropertyChanged(nameof(SpeedLimitMinText));
            }
        }

        string speedLimitMaxText;

        public string SpeedLimitMaxText
        {
            get => speedLimitMaxText;
            set
            {
                if (string.Equals(speedLimitMaxText, value))
                    return;

                speedLimitMaxText = value;
                RaisePropertyChanged(nameof(SpeedLimitMaxText));
            }
        }

        /// <summary>
        /// A new command is built on every read, so raising a change for this property hands the
        /// binding a fresh instance; it only reports the current inside speed to analytics.
        /// </summary>
        public ICommand SliderInsideSpeedCommand =>
                  new CommandEx(() =>
                  {
                      var property = new Dictionary<string, string>();
                      property.Add("Value", MaxSpeedInside.ToString(CultureInfo.InvariantCulture).ToString());
                      App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SetGeofenceInsideSpeed, property);

                  });

        /// <summary>
        /// Same pattern as the inside slider command, reporting MaxSpeedOutside.
        /// </summary>
        public ICommand SliderOutsideSpeedCommand =>
                  new CommandEx(() =>
                  {
                      var property = new Dictionary<string, string>();
                      property.Add("Value", MaxSpeedOutside.ToString(CultureInfo.InvariantCulture));
                      App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SetGeofenceOutsideSpeed, property);
                  });



        private Vehicle vehicle;

        public Vehicle Vehicle
        {
            get => vehicle;
            private set
            {
                if (Equals(vehicle, value))
                    return;

                vehicle = value;
                RaisePropertyChanged(nameof(Vehicle));
            }
        }

        private Geofence geofence;

        /// <summary>
        /// Besides itself, the setter raises every property derived from the geofence so title,
        /// name, drawn state and image all refresh together.
        /// </summary>
        public Geofence Geofence
        {
            get => geofence;
            set
            {
                if (Equals(geofence, value))
                    return;

                geofence = value;
                RaisePropertyChanged(nameof(PageTitle));
                RaisePropertyChanged(nameof(GeofenceNotDrawn));
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(GeofenceImageSource));
                RaisePropertyChanged(nameof(Geofence));
            }
        }

        private YouthGeofenceData youthGeofenceData;
        /// <summary>
        /// Raising the slider commands here re-creates them so they report values from the new data
        /// object.
        /// </summary>
        public YouthGeofenceData YouthGeofenceData
        {
            get => youthGeofenceData;
            set
            {
                if (Equals(youthGeofenceData, value))
                    return;

                youthGeofenceData = value;
                RaisePropertyChanged(nameof(IsGeofenceActive));
                RaisePropertyChanged(nameof(MaxSpeedInside));
                RaisePropertyChanged(nameof(SliderInsideSpeedCommand));
                RaisePropertyChanged(nameof(MaxSpeedOutside));
                RaisePropertyChanged(nameof(SliderOutsideSpeedCommand));
                RaisePropertyChanged(nameof(YouthGeofenceData));
            }
        }

        /// <summary>
        /// Creating uses the create format; editing a geofence with a blank or missing name uses
        /// the edit format; otherwise the geofence's own name is shown title-cased.
        /// </summary>
        public string PageTitle => 
            isCreating ? 
                string.Format(StringResources.GeofenceEditPageCreateTitle, whatGeofenceIsCalled).ToTitleCase() : 
                string.IsNullOrWhiteSpace(geofence?.Name) ? 
                    string.Format(StringResources.GeofenceEditPageEditTitle, whatGeofenceIsCalled).ToTitleCase() : 
                    geofence.Name.ToTitleCase();

        /// <summary>
        /// True while either a snapshot image or a geofence reload is in progress; both source
        /// setters raise it.
        /// </summary>
        public bool IsLoadingSnapshot => IsLoadingSnapshotImage || IsReloadingGeofence;
              
        /// <summary>
        /// Reads geofence without a null check, so it assumes Geofence has been set before bindings
        /// read it.
        /// </summary>
        public bool GeofenceNotDrawn => 
            !geofence.IsValid;

        /// <summary>
        /// Edits go into the Geofence instance received on navigation; only SaveCommand persists
        /// them.
        /// </summary>
        public string Name
        {
            get => geofence.Name;
            set
            {
                if (value != geofence.Name)
                {
                    geofence.Name = value;
                    SetDirty(true);
                }

                // Raised even when the value is unchanged, so bindings re-read the stored name.
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Reads and writes YouthGeofenceData directly, so it needs that data to be set
        /// (AnalyzeYouthData or the edit arguments provide it).
        /// </summary>
        public bool IsGeofenceActive
        {
            get => youthGeofenceData.IsActive;
            set
            {
                if (value != youthGeofenceData.IsActive)
                {
                    youthGeofenceData.IsActive = value;
                    SetDirty(true);
                }

                RaisePropertyChanged();
            }
        }

        public int MaxSpeedInside
        {
            get => youthGeofenceData.MaxSpeedInside;
            set
            {

                if (value != youthGeofenceData.MaxSpeedInside)
                {
                    youthGeofenceData.MaxSpeedInside = value;
                    SetDirty(true);
                }

                // Re-creates the slider command so its analytics tag reports the new inside speed.
                RaisePropertyChanged(nameof(SliderInsideSpeedCommand));
                RaisePropertyChanged();
            }
        }
        public int MaxSpeedOutside
        {
            get => youthGeofenceData.MaxSpeedOutside;
            set
            {

                if (value != youthGeofenceData.MaxSpeedOutside)
                {
                    youthGeofenceData.MaxSpeedOutside = value;
                    SetDirty(true);
                }

                RaisePropertyChanged(nameof(SliderOutsideSpeedCommand));
                RaisePropertyChanged();
            }
        }

        bool isLoadingSnapshotImage;
        public bool IsLoadingSnapshotImage
        {
            get => isLoadingSnapshotImage;
            set
            {
                if (isLoadingSnapshotImage == value)
                    return;

                isLoadingSnapshotImage = value;
                RaisePropertyChanged(nameof(IsLoadingSnapshot));
                RaisePropertyChanged();
            }
        }

        bool isReloadingGeofence;
        public bool IsReloadingGeofence
        {
            get => isReloadingGeofence;
            set
            {
                if (isReloadingGeofence == value)
                    return;

                isReloadingGeofence = value;
                RaisePropertyChanged(nameof(IsLoadingSnapshot));
                RaisePropertyChanged(nameof(GeofenceImageSource));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Uses the widest snapshot, e.g. widths 320 and 640 give the 640 one's URL; returns null
        /// while reloading, which clears the image until IsReloadingGeofence turns false and raises
        /// this again.
        /// </summary>
        public ImageSource GeofenceImageSource =>
              geofence?.Snapshots?.Any() == true && !IsReloadingGeofence
                  ? ImageSource.FromUri(new Uri(geofence.Snapshots.OrderByDescending(s => s.Width).First().Url))
                  : null;

        /// <summary>
        /// Marks the page dirty before opening the modal drawing page with the same geofence
        /// instance, so a later save persists whatever the drawing page changes on it.
        /// </summary>
        public CommandEx CreateOrEditGeofenceCommand => createOrEditGeofenceCommand ??
                      (createOrEditGeofenceCommand = new CommandEx(async () =>
                      {
                          App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.DrawGeofence);
                          SetDirty(true);
                          await NavigateToModal<GeofenceSelectionPageModel>(new GeofenceSelectionArguments(geofence));
                      }));

        /// <summary>
        /// The speed picked on the editor page comes back as EditSpeedArguments to OnNavigatedTo,
        /// which applies it through MaxSpeedInside.
        /// </summary>
        public CommandEx EditInsideGeofenceSpeedCommand => editInsideGeofenceSpeedCommand ??
                          (editInsideGeofenceSpeedCommand = new CommandEx(async () =>
                          {
                              var arguents = CreateEditSpeedArguents(SpeedType.InsideGeofence);
                              await NavigateTo<EditSpeedPageModel>(arguents);
                          }));

        public CommandEx EditOutsideGeofenceSpeedCommand => editOutsideGeofenceSpeedCommand ??
                              (editOutsideGeofenceSpeedCommand = new CommandEx(async () =>
                              {
                                  var arguents = CreateEditSpeedArguents(SpeedType.OutsideGeofence);
                                  await NavigateTo<EditSpeedPageModel>(arguents);
                              }));

        /// <summary>
        /// Saves only when dirty and the geofence exists and is valid, links the youth data to the
        /// vehicle when there is one, then tells listeners to refresh and flags the caller's
        /// arguments as modified; it navigates back in every case, even when nothing was saved.
        /// </summary>
        public CommandEx SaveCommand => saveCommand ??
                   (saveCommand = new CommandEx(async () =>
                   {
                       if (isDirty && Geofence != null && Geofence.IsValid)
                       {
                           await geofenceService.SaveGeofence(Geofence);

                           if (Vehicle != null)
                           {
                               await geofenceService.AssociateGeofenceWithVehicle(YouthGeofenceData, Vehicle);
                           }
                           eventHub.Publish(new UpdateYouthVehicleMessage());


                           if (PreviousPageModelArguments is EditGeofenceArguments editGeofenceArguments)
                           {
                               editGeofenceArguments.GeofenceModified = true;
                           }
                       }

                       await GoBack();
                   }));

        /// <summary>
        /// After confirmation, with the area feature off the geofence itself is deleted; with it
        /// on, the area is only unlinked from the vehicle. With the feature on and no vehicle
        /// nothing is removed, yet the update message and modified flag still go out.
        /// </summary>
        public CommandEx DeleteCommand => deleteCommand ??
                   (deleteCommand = new CommandEx(async () =>
                   {
                       var confirmDelete = await dialogService.ConfirmAsync(string.Format(StringResources.GeofenceEditPageModelConfirmDeleteMessageFormat, whatGeofenceIsCalled.ToLower()), StringResources.GeofenceEditPageModelConfirmDeleteTitle);
                       if (!confirmDelete)
                           return;

                       App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.DeleteGeofence);

                       if (!featureService.IsAreaFeatureEnabled())
                       {
                           await geofenceService.DeleteGeofence(Geofence);
                       }
                       else if (Vehicle != null)
                       {
                           await geofenceService.UnassociateGeofenceWithVehicle(Geofence.GuidKey, Vehicle);
                       }
                       eventHub.Publish(new UpdateYouthVehicleMessage());

                       if (PreviousPageModelArguments is EditGeofenceArguments editGeofenceArguments)
                       {
                           editGeofenceArguments.GeofenceModified = true;
                       }
                       await GoBack();
                   }));

        /// <summary>
        /// Needs Vehicle to be set. The allowed range comes from the vehicle's display type, and
        /// full-size display types use their own speed interval instead of the youth one. The min
        /// and max are passed in miles per hour, truncated by the int cast, e.g. 15.9 mph becomes
        /// 15.
        /// </summary>
        public EditSpeedArguments CreateEditSpeedArguents(SpeedType speedType)
        {
            var (minSpeedForDisplayType, maxSpeedForDisplayType) = 
                b1DisplayTypeService.MaxSpeedRangeForDisplayType(Vehicle.DisplayType);
            var minSpeed = minSpeedForDisplayType;
            var maxSpeed = maxSpeedForDisplayType;
            var interval = b1DisplayTypeService.YouthB1SpeedInterval;

            if (b1DisplayTypeService.IsFullsizeB1DisplayType(Vehicle.DisplayType))
            {
               interval = b1DisplayTypeService.FullsizeB1SpeedInterval;
            }

            // Stays null for any speed type other than inside or outside.
            int? _selectedSpeed = default(int?);

            if (speedType == SpeedType.InsideGeofence)
            {
                _selectedSpeed = YouthGeofenceData.MaxSpeedInside;
            }
            else if (speedType == SpeedType.OutsideGeofence)
            {
                _selectedSpeed = YouthGeofenceData.MaxSpeedOutside;
            }

            return new EditSpeedArguments(
                     speedType,
                     (int)minSpeed.MilesPerHour,
                     (int)maxSpeed.MilesPerHour,
                     _selectedSpeed,
                     interval);
        }
                
        /// <summary>
        /// The ??= subscribes only when no subscription is held, so calling this again before
        /// OnNavigatingFrom does not add a second handler.
        /// </summary>
        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            SubToken ??= eventHub.Subscribe<GenerateSnapshotMessage>(obj =>
            {
                // Passing true forces a regeneration when the geofence already has snapshots.
                GenerateSnapshot(true);
            });

            var argument = navEventArgs?.Parameter;

            // No parameter means a new geofence; an existing Geofence instance is kept rather than
            // replaced.
            if (argument == null)
            {
                isCreating = true;

                if (Geofence == null)
                    Geofence = geofenceService.CreateGeofence();

                // Needs Vehicle to be set already or to be found through the geofence service;
                // AnalyzeYouthData dereferences it.
                AnalyzeYouthData();
            }
            else if (argument is EditGeofenceArguments editGeofenceArg)
            {
                YouthGeofenceData = editGeofenceArg.YouthGeofenceData;
                Vehicle = editGeofenceArg.Vehicle;
                Geofence = editGeofenceArg.Geofence;
                // The caller decides create versus edit mode, which in turn decides the page
                // title.
                isCreating = !editGeofenceArg.EditExistingGeofence;

                //set speeds here since we now know what b1 is in use - mph settings default
                var (minSpeedForDisplayType, maxSpeedForDisplayType) =
                                b1DisplayTypeService.MaxSpeedRangeForDisplayType(Vehicle.DisplayType);
                var minSpeed = minSpeedForDisplayType;
                var maxSpeed = maxSpeedForDisplayType;

                //unit setting
                var useMph = !User.StaticUseMetricUnits;

                if (!useMph)
                {
                    // The int cast truncates, e.g. 24.9 km/h shows as 24.
                    SpeedLimitMinValue = (int)minSpeed.KilometersPerHour;
                    SpeedLimitMaxValue = (int)maxSpeed.KilometersPerHour;
                    SpeedLimitMinText = string.Format("{0} kph", SpeedLimitMinValue);
                    SpeedLimitMaxText = string.Format("{0} kph", SpeedLimitMaxValue);
                }
                else
                {
                    SpeedLimitMinValue = (int)minSpeed.MilesPerHour;
                    SpeedLimitMaxValue = (int)maxSpeed.MilesPerHour;
                    SpeedLimitMinText = string.Format("{0} mph", SpeedLimitMinValue);
                    SpeedLimitMaxText = string.Format("{0} mph", SpeedLimitMaxValue);
                }

                // A null geofence in the arguments is replaced by a fresh one before the youth
                // data and snapshot steps, which both read Geofence.
                if (Geofence == null)
                    Geofence = geofenceService.CreateGeofence();

                AnalyzeYouthData();
                // Existing snapshots are regenerated only when the caller reports the geofence was
                // modified.
                GenerateSnapshot(editGeofenceArg.GeofenceModified);
            }
            else if (argument is EditSpeedArguments speedArg)
            {
                // A result without a selected speed leaves both speeds unchanged; assigning
                // through the properties marks the page dirty only if the value differs.
                if (speedArg.SelectedSpeed.HasValue)
                {
                    if (speedArg.SpeedType == SpeedType.InsideGeofence)
                    {
                        MaxSpeedInside = speedArg.SelectedSpeed.Value;
                        var property = new Dictionary<string, string>();
                        property.Add("Value", speedArg.SelectedSpeed.Value.ToString(CultureInfo.InvariantCulture));
                        App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SetGeofenceInsideSpeed, property);
                    }
                    else if (speedArg.SpeedType == SpeedType.OutsideGeofence)
                    {
                        var property = new Dictionary<string, string>();
                        property.Add("Value", speedArg.SelectedSpeed.Value.ToString(CultureInfo.InvariantCulture));
                        App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SetGeofenceOutsideSpeed, property);
                        MaxSpeedOutside = speedArg.SelectedSpeed.Value;
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Dropping the subscription here keeps snapshot messages from being handled while the page
        /// is not shown; OnNavigatedTo subscribes again on return.
        /// </summary>
        protected override async Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            await Task.Delay(0);

            if (SubToken != null)
            {
                eventHub.Unsubscribe<GenerateSnapshotMessage>(SubToken);
                SubToken = null;
            }
        }

        /// <summary>
        /// Builds default youth data (20 inside, 10 outside, a new Guid, linked to the geofence's
        /// Guid), keeps the current Vehicle or looks up the one associated with the geofence, then
        /// uses the vehicle's existing entry for this geofence if there is one. A default entry is
        /// not added to the vehicle here; saving it goes through AssociateGeofenceWithVehicle.
        /// </summary>
        private void AnalyzeYouthData()
        {
            var youthGeofenceData = new YouthGeofenceData
            {
                Guid = System.Guid.NewGuid(),
                GeofenceId = Geofence.Guid,
                MaxSpeedInside = 20,
                MaxSpeedOutside = 10
            };
            Vehicle = Vehicle != null ? Vehicle : geofenceService.GetAssociatedVehicle(Geofence);
            var youthData = Vehicle.VehicleIntegrationProperties.YouthGeofenceData.FirstOrDefault(g => g.GeofenceId == Geofence.Guid);
            YouthGeofenceData = youthData != null ? youthData : youthGeofenceData;
        }

        /// <summary>
        /// Does nothing for an invalid geofence. A valid one with no snapshots gets a new snapshot.
        /// One with snapshots is regenerated only when modified is true, and otherwise keeps its
        /// current image.
        /// </summary>
        private void GenerateSnapshot(bool modified)
        {
            if (geofence.IsValid)
            {
                if (geofence.Snapshots == null || !geofence.Snapshots.Any())
                {
                    GetNewSnapshot();
                }
                else if (modified)
                {
                    RegenerateSnapshot();
                }
                RaisePropertyChanged(nameof(GeofenceNotDrawn));
            }
        }

        /// <summary>
        /// Sets the reloading flag on the calling thread, creates the snapshot in the background
        /// and posts results back to the UI thread. Network errors are ignored and other errors
        /// logged, and in both cases the snapshot stays null and the existing list is untouched.
        /// </summary>
        private void GetNewSnapshot()
        {
            IsReloadingGeofence = true;

            threadHelper.InvokeOnBackgroundThread(async () =>
                {
                    Snapshot snapshot = null;

                    try
                    {
                        snapshot = await geofenceService.CreateSatelliteSnapshot(Geofence);
                    }
                    catch (Exception ex)
                    {
                        if (!ex.IsNetworkException())
                            this.Log().Warn("Error retrieving geofence snapshots -- GeofenceEditPageModel.GetNewSnapshot", new object[] { ex });
                    }
                    finally
                    {
                        // Runs in finally so the reloading flag is cleared whether or not creation
                        // succeeded.
                        threadHelper.BeginInvoke(() =>
                        {
                            try
                            {
                                IsReloadingGeofence = false;
                            }
                            catch (Exception) { }
                        });
                    }

                    if (snapshot != null)
                        threadHelper.BeginInvoke(() =>
                        {
                            try
                            {
                                // Replaces any previous snapshots with just the new one;
                                // exceptions inside this posted action are discarded.
                                Geofence.Snapshots = new List<Snapshot> { snapshot };
                                RaisePropertyChanged(nameof(GeofenceImageSource));
                            }
                            catch (Exception) { }
                        });
                }).Forget();
        }

        /// <summary>
        /// Asks the service to regenerate the geofence's snapshot in the background; errors are
        /// handled as in GetNewSnapshot.
        /// </summary>
        private void RegenerateSnapshot()
        {
            IsReloadingGeofence = true;

            threadHelper.InvokeOnBackgroundThread(async () =>
            {
                try
                {
                    await geofenceService.RegenerateSnapshot(Geofence);
                }
                catch (Exception ex)
                {
                    if (!ex.IsNetworkException())
                        this.Log().Warn("Error updating geofence snapshots -- GeofenceEditPageModel.RegenerateSnapshot", new object[] { ex });
                }
                finally
                {
                    threadHelper.BeginInvoke(() =>
                    {
                        try
                        {
                            // Runs before clearing the flag, whose setter raises
                            // GeofenceImageSource so the image is rebuilt from the snapshot URL.
                            // If Snapshots is empty, First throws, the catch discards it and
                            // IsReloadingGeofence stays true.
                            Geofence.Snapshots.First().AppendTicksAsQueryString();
                            IsReloadingGeofence = false;
                        }
                        catch (Exception) { }
                    });
                }
            }).Forget();
        }

        /// <summary>
        /// Every call in this class passes true, so once set the flag is not cleared for the page's
        /// lifetime.
        /// </summary>
        private void SetDirty(bool isDirty)
        {
            this.isDirty = isDirty;
        }
    }
}
