/*
 * Drives a page for editing a tracker device's rider profile: its handle, color, phone sharing and
 * phone number. OnNavigatingTo loads the profile for a device id into DeviceProfile, which is the
 * shared state. The bindable properties read and write through that profile and fall back to
 * defaults while it is null. SaveCommand fills an empty handle from Account, trims it and sends
 * the profile to the device service. It then calls PostProfileUpdates, which publishes a
 * TrackerUpdateMessage carrying the new color and always ends by navigating back through
 * HandleDone.
 */
using Acr.UserDialogs;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using Splat;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class TrackerProfileEditPageModel : GroupRidePageModelBase
    {
        private readonly IFeatureService featureService;
        private readonly IRiderProfileServiceClient riderProfileServiceClient;
        private readonly IUserDialogs dialogService;
        private readonly IGroupRideService trackerService;
        private readonly IEventHub eventHub;
        private readonly INavigationService navigationService;
        private readonly IGroupRideDeviceService groupRideDeviceService;
        private readonly LocalyticsXamarin.Forms.ILocalyticsXamarinForms localyticsXamarinForms;
        private CommandEx saveCommand;

        /// <summary>
        /// IsMobileDevice reads this list, so replacing it raises a change notification for that
        /// property as well.
        /// </summary>
        private List<string> MobileDeviceTypes
        {
            get => mobileDeviceTypes;
            set
            {
                if (Equals(MobileDeviceTypes, value))
                {
                    return;
                }

                mobileDeviceTypes = value;
                RaisePropertyChanged(nameof(IsMobileDevice));
                RaisePropertyChanged(nameof(MobileDeviceTypes));
            }
        }

        /// <summary>
        /// List.Contains compares strings ordinally and case-sensitively, so "IPhone" matches but
        /// "iPhone" does not.
        /// </summary>
        private List<string> mobileDeviceTypes = new List<string>
        {
            "AndroidPhone",
            "AndroidTablet",
            "IPhone",
            "IPad",
        };

        public TrackerProfileEditPageModel(
            IFeatureService featureService,
            IGroupRideService trackerService,
            IRiderProfileServiceClient riderProfileServiceClient,
            IUserDialogs dialogService,
            IEventHub eventHub,
            INavigationService navigationService,
            INetworkConnectivityService networkConnectivityService,
            IGroupRideDeviceService groupRideDeviceService,
            LocalyticsXamarin.Forms.ILocalyticsXamarinForms localyticsXamarinForms)
            : base(eventHub, networkConnectivityService)
        {
            this.featureService = featureService;
            this.trackerService = trackerService;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.navigationService = navigationService;
            this.groupRideDeviceService = groupRideDeviceService;
            this.localyticsXamarinForms = localyticsXamarinForms;
        }

        private GroupRideDeviceProfile deviceProfile;

        /// <summary>
        /// Every bindable property reads from this profile, so replacing it raises change
        /// notifications for all of them.
        /// </summary>
        public GroupRideDeviceProfile DeviceProfile
        {
            get => this.deviceProfile;
            set
            {
                if (Equals(this.deviceProfile, value))
                {
                    return;
                }

                this.deviceProfile = value;
                RaisePropertyChanged(nameof(IsMobileDevice));
                RaisePropertyChanged(nameof(Color));
                RaisePropertyChanged(nameof(IsPhoneShared));
                RaisePropertyChanged(nameof(NickName));
                RaisePropertyChanged(nameof(Phone));
                RaisePropertyChanged(nameof(DeviceProfile));
            }
        }

        private string account;

        /// <summary>
        /// NickName falls back to Account when the handle is null, which is why a change here also
        /// notifies NickName.
        /// </summary>
        public string Account
        {
            get => account;
            set
            {
                if (string.Equals(account, value, StringComparison.Ordinal))
                {
                    return;
                }

                account = value;
                RaisePropertyChanged(nameof(NickName));
                RaisePropertyChanged(nameof(Account));
            }
        }

        private string imageIconColor;

        public string ImageIconColor
        {
            get => imageIconColor;
            set
            {
                if (string.Equals(imageIconColor, value, StringComparison.Ordinal))
                {
                    return;
                }

                imageIconColor = value;
                RaisePropertyChanged(nameof(ImageIconColor));
            }
        }

        /// <summary>
        /// While no profile is loaded, Contains is called with null, which finds nothing in the
        /// list and gives false.
        /// </summary>
        public bool IsMobileDevice => MobileDeviceTypes.Contains(DeviceProfile?.DeviceType);

        /// <summary>
        /// Reads Blue while there is no profile or no color. Otherwise the getter also sets
        /// ImageIconColor by formatting GroupRideImage with the title-cased color name, so
        /// ImageIconColor changes only when Color is read.
        /// </summary>
        public EntityColor Color
        {
            get
            {
                if (DeviceProfile == null ||
                    !DeviceProfile.Color.HasValue)
                {
                    return EntityColor.Blue;
                }

                ImageIconColor =  String.Format( StringResources.GroupRideImage, DeviceProfile.Color.ToString().ToTitleCase());
                return DeviceProfile.Color.Value;
            }

            set
            {
                // The comparison uses the getter, so setting Blue on a profile that has no color
                // counts as no change and stores nothing.
                if (this.Color == value)
                {
                    return;
                }

                if (this.DeviceProfile != null)
                {
                    this.DeviceProfile.Color = value;
                }

                RaisePropertyChanged(nameof(Color));
            }
        }

        public bool IsPhoneShared
        {
            // Comparing with true turns a null profile into false.
            get => this.DeviceProfile?.IsPhoneShared == true;
            set
            {
                if (this.IsPhoneShared == value)
                {
                    return;
                }

                if (this.DeviceProfile != null)
                {
                    this.DeviceProfile.IsPhoneShared = value;
                }

                RaisePropertyChanged(nameof(IsPhoneShared));
            }
        }

        /// <summary>
        /// The feature service is asked on every read; the result is not cached.
        /// </summary>
        public bool IsMotorcycleEnabled => featureService.IsMotorcycleEnabled();

        /// <summary>
        /// Reads empty with no profile and Account when the handle is null. Otherwise it shows at
        /// most the first 16 characters, so a 20-character handle displays its first 16 while the
        /// stored Handle keeps all 20.
        /// </summary>
        public string NickName
        {
            get
            {
                if (null == this.DeviceProfile)
                {
                    return string.Empty;
                }

                if (null == this.DeviceProfile.Handle)
                {
                    return Account;
                }

                if (this.DeviceProfile.Handle.Length <= 16)
                {
                    return this.DeviceProfile.Handle;
                }

                return this.DeviceProfile.Handle.Substring(0, 16);
            }

            set
            {
                // The comparison is against the displayed value, which may be shortened, and not
                // against the stored handle.
                if (string.Equals(this.NickName, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (null != this.DeviceProfile)
                {
                    this.DeviceProfile.Handle = value;
                }

                RaisePropertyChanged(nameof(NickName));
            }
        }

        /// <summary>
        /// The getter formats the stored number for display; the setter converts the display text
        /// back before storing it.
        /// </summary>
        public string Phone
        {
            get
            {
                if (this.DeviceProfile == null)
                {
                    return string.Empty;
                }

                return PhoneNumberHelper.FormatPhoneNumberForDisplay(this.DeviceProfile.PhoneNumber);
            }

            set
            {
                if (string.Equals(this.Phone, value, StringComparison.Ordinal))
                {
                    return;
                }

                // A null value stores nothing but still raises the notification.
                if (value == null)
                {
                }
                else
                {
                    string val = PhoneNumberHelper.FormatPhoneNumberFromDisplay(value);

                    // A converted number longer than 10 characters is not stored; the notification
                    // then makes the binding re-read and show the number that is still stored.
                    if (val.Length <= 10 && this.DeviceProfile != null)
                    {
                        this.DeviceProfile.PhoneNumber = val;
                    }
                }

                RaisePropertyChanged(nameof(Phone));
            }
        }

        /// <summary>
        /// With no profile, the command shows an error alert and stops. An empty NickName means an
        /// empty handle, or a null handle together with an empty Account; in that case the handle
        /// is taken from Account. Network failures in either step are swallowed, so
        /// PostProfileUpdates still runs after a failed profile upload. Other exceptions leave the
        /// command.
        /// </summary>
        public CommandEx SaveCommand => this.saveCommand ??
                              (this.saveCommand = new CommandEx(
                                  async () =>
                                  {        
                                      if (this.DeviceProfile == null)
                                      {
                                          dialogService.Alert(GlobalAlert.TrackerServiceProfileSaveError.GetDisplayValue(), StringResources.AlertTitleError, StringResources.OkString);
                                          await Task.Delay(0);
                                          return;
                                      }

                                      if (string.IsNullOrEmpty(this.NickName))
                                      {
                                          this.DeviceProfile.Handle = this.Account;
                                      }

                                      try
                                      {  string handle = this.DeviceProfile.Handle.Trim();
                                          this.DeviceProfile.Handle = handle;
                                          await this.groupRideDeviceService.UpdateDeviceProfileAsync(this.DeviceProfile);
                                      }
                                      catch (Exception ex)
                                      {
                                          if (!ex.IsNetworkException())
                                          {
                                              throw;
                                          }
                                      }

                                      try
                                      {
                                          await this.PostProfileUpdates();
                                      }
                                      catch (Exception ex)
                                      {
                                          if (!ex.IsNetworkException())
                                          {
                                              throw;
                                          }
                                      }
                                  }));

        /// <summary>
        /// Only a string parameter is used. When the service returns null, the current
        /// DeviceProfile is left unchanged.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            if (parameter is string deviceId  )
            {
               GroupRideDeviceWithProfile deviceProfile = await groupRideDeviceService.GetDeviceWithProfileAsync(deviceId);
                if(deviceProfile != null) { 
                    this.DeviceProfile = deviceProfile.Profile;
                }
            }
          
           
        }



        /// <summary>
        /// Tags the Done analytics event, then goes back without passing a result.
        /// </summary>
        private async Task HandleDone()
        {
            this.localyticsXamarinForms.TagEvent(AnalyticsEventTags.EditProfilePage.TapDone);
            await this.navigationService.GoBack(null, false);
        }

        /// <summary>
        /// The loading dialog's cancel action cancels cts, and cts is only checked in the catch
        /// block: an error that happens after the user cancels is dropped instead of rethrown. The
        /// local tracker update gets the profile's color copied onto it and is published on the
        /// event hub.
        /// </summary>
        private async Task PostProfileUpdates()
        {
            IProgressDialog progressDialog = null;
            var cts = new CancellationTokenSource();

            try
            {
                var currentGroupName = StringResources.TrackerNotifyProfileUpdating;
                progressDialog = this.dialogService.Loading(currentGroupName, cts.Cancel);
                // ConfigureAwait(true) resumes on the captured context, so the publish and the
                // dialog calls that follow run where they started.
                var update = await this.trackerService.GetLocalUpdate().ConfigureAwait(true);
                update.Color = DeviceProfile.Color;
                this.eventHub.Publish(new TrackerUpdateMessage(update));
            }
            catch (Exception ex)
            {
                if (ex.IsNetworkException())
                {
                    await this.dialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToUpdateProfile);
                }
                else if (!(cts.IsCancellationRequested))
                {
                    this.Log().Warn(ex, GlobalAlert.TrackerServiceProfileUpdateError.GetDisplayValue());
                    throw;
                }
            }
            finally
            {
                // The finally block runs before a rethrown exception leaves the method, so the
                // dialog is hidden and the page navigates back on success, on network failure and
                // on rethrow alike.
                if (progressDialog.IsShowing)
                {
                    progressDialog.Hide();
                }
                await this.HandleDone();
            }
        }
    }
}
