/*
 * Backs the notification settings screen: it loads the rider profile, turns that profile's per-app
 * notification preferences into category lists and groups for binding, and writes the user's
 * toggles back to the profile service. Assigning RiderProfile rebuilds all lists through
 * SetupNotifications. The toggle commands look up the matching group in NotificationsGroup, flip
 * its flags, then UpdateRiderProfileNotificationSettings copies every group's flags into the
 * profile's preference entries and saves the whole profile. Separately, IsNotificationsEnabled
 * mirrors the device's notification permission and is refreshed on navigating to the page, on
 * navigating back to it and on app resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Also takes part in app life-cycle callbacks (OnResume, OnSleep), so the permission flag can
    /// be re-read when the app returns to the foreground.
    /// </summary>
    public class NotificationSettingsPageModel : PageModelBase, IEnableLogger, IApplicationLifeCycleAware
    {
        private readonly IEventHub eventHub;
        private readonly IUserDialogs userDialogs;
        private readonly IFeatureService featureService;
        private readonly INavigationService navigationService;
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private readonly INotificationService notificationService;
        private readonly IRiderProfileServiceClient riderProfileServiceClient;
        private readonly IConfigurationService configService;
        private readonly IGarageService garageService;
        private CommandEx backButtonCommand;
        private CommandEx updateGroupCommand;
        private CommandEx updateEmailPreferenceGroupCommand;
        private CommandEx updateNotificationPreferenceGroup;
        private CommandEx enableNotificationsCommand;
        /// <summary>
        /// Category lists built by SetupNotifications from the profile's stored preferences.
        /// </summary>
        private List<NotificationSettingModel> securitySettings;
        private List<NotificationSettingModel> maintenanceSettings;
        private List<NotificationSettingModel> ridingSettings;
        private List<NotificationSettingModel> accountsAndAccessSettings;
        private List<NotificationSettingModel> alwaysNotifySettings;
        /// <summary>
        /// Working list for security entries; SecuritySettings is later set to this same instance
        /// rather than a copy.
        /// </summary>
        private List<NotificationSettingModel> newSecuritySettings;
        /// <summary>
        /// Groups shown on screen, in the order Riding, Security (only with location alerts),
        /// Maintenance; the toggle handlers find groups here by GroupName.
        /// </summary>
        private List<NotificationPreferencesGroup> notificationsGroup;
        /// <summary>
        /// Whether the device currently allows notifications, as reported by the notification
        /// service.
        /// </summary>
        private bool isNotificationsEnabled;
        private RiderProfile riderProfile;

        /// <summary>
        /// Commands are created on first access and cached. The "as" cast turns any argument that
        /// is not a NotificationPreferencesGroup into null rather than throwing at this point.
        /// </summary>
        public CommandEx UpdateGroupCommand => updateGroupCommand ?? (updateGroupCommand = new CommandEx(arg => OnUpdateGroupAsync(arg as NotificationPreferencesGroup)));
        public CommandEx UpdateEmailPreferenceGroupCommand => updateEmailPreferenceGroupCommand ?? (updateEmailPreferenceGroupCommand = new CommandEx(arg => OnUpdateEmailPreferenceGroupAsync(arg as NotificationPreferencesGroup)));
        public CommandEx UpdateNotificationPreferenceGroupCommand => updateNotificationPreferenceGroup ?? (updateNotificationPreferenceGroup = new CommandEx(arg => OnUpdateNotificationPreferenceGroupAsync(arg as NotificationPreferencesGroup)));
        public CommandEx BackButtonCommand => backButtonCommand ?? (backButtonCommand = new CommandEx(OnBackAsync));
        public CommandEx EnableNotificationsCommand => enableNotificationsCommand ?? (enableNotificationsCommand = new CommandEx(OnEnableNotificationsAsync));

        /// <summary>
        /// Equals on List compares references, so assigning a new list raises PropertyChanged while
        /// assigning the same instance does nothing; adding items to the current list never raises
        /// from this setter.
        /// </summary>
        public List<NotificationSettingModel> SecuritySettings
        {
            get => securitySettings;
            set
            {
                if (Equals(SecuritySettings, value))
                {
                    return;
                }

                securitySettings = value;
                RaisePropertyChanged();
            }
        }

        public List<NotificationSettingModel> MaintenanceSettings
        {
            get => maintenanceSettings;
            set
            {
                if (Equals(MaintenanceSettings, value))
                {
                    return;
                }

                maintenanceSettings = value;
                RaisePropertyChanged();
            }
        }

        public List<NotificationSettingModel> RidingSettings
        {
            get => ridingSettings;
            set
            {
                if (Equals(RidingSettings, value))
                {
                    return;
                }

                ridingSettings = value;
                RaisePropertyChanged();
            }
        }

        public List<NotificationSettingModel> AccountsAndAccessSettings
        {
            get => accountsAndAccessSettings;
            set
            {
                if (Equals(AccountsAndAccessSettings, value))
                {
                    return;
                }

                accountsAndAccessSettings = value;
                RaisePropertyChanged();
            }
        }

        public List<NotificationSettingModel> AlwaysNotifySettings
        {
            get => alwaysNotifySettings;
            set
            {
                if (Equals(AlwaysNotifySettings, value))
                {
                    return;
                }

                alwaysNotifySettings = value;
                RaisePropertyChanged();
            }
        }

        public List<NotificationSettingModel> NewSecuritySettings
        {
            get => newSecuritySettings;
            set
            {
                if (Equals(NewSecuritySettings, value))
                {
                    return;
                }

                newSecuritySettings = value;
                RaisePropertyChanged();
            }
        }

        public List<NotificationPreferencesGroup> NotificationsGroup
        {
            get => notificationsGroup;
            set
            {
                if (Equals(NotificationsGroup, value))
                {
                    return;
                }

                notificationsGroup = value;
                RaisePropertyChanged();
            }
        }

        public bool IsNotificationsEnabled
        {
            get => isNotificationsEnabled;
            set
            {
                if (isNotificationsEnabled == value)
                {
                    return;
                }

                isNotificationsEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds the notification lists before raising PropertyChanged, so bindings see the
        /// rebuilt lists. Assigning the instance already held skips the rebuild entirely.
        /// </summary>
        protected RiderProfile RiderProfile
        {
            get => riderProfile;
            set
            {
                if (Equals(riderProfile, value))
                {
                    return;
                }

                riderProfile = value;
                OnRiderProfileChanged();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Stores the injected services and starts NewSecuritySettings as an empty list, so
        /// SetupNotifications can append ignition entries to it even when the location-alerts
        /// branch does not replace it.
        /// </summary>
        public NotificationSettingsPageModel(IEventHub eventHub, IUserDialogs userDialogs, IFeatureService featureService, INavigationService navigationService, IThreadInvocationHelper uiThreadInvocation, INotificationService notificationService, IRiderProfileServiceClient riderProfileServiceClient, IConfigurationService configService, IGarageService garageService)
        {
            this.eventHub = eventHub;
            this.userDialogs = userDialogs;
            this.featureService = featureService;
            this.navigationService = navigationService;
            this.uiThreadInvocation = uiThreadInvocation;
            this.notificationService = notificationService;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.configService = configService;
            this.garageService = garageService;

            NewSecuritySettings = new List<NotificationSettingModel>();
        }

        /// <summary>
        /// Fetches the profile and assigns it, which builds all lists through the RiderProfile
        /// setter, then reads the device permission; the profile load finishes before the
        /// permission check starts.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            RiderProfile = await riderProfileServiceClient.GetRiderProfile(false);
            await UpdateDevicePermissionAsync();
        }
        
        /// <summary>
        /// Returning from another page, such as the permission confirmation popup, either requests
        /// permission or just re-reads it, depending on the navigation parameters.
        /// </summary>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            // All four checks must pass: parameters of the right type, the key present, its value
            // readable as bool, and that value true. Any other case, including a null parameter,
            // falls through to a plain permission refresh.
            if (parameter is INavigationParameters navigationParameters &&
                navigationParameters.ContainsKey("RequestNotificationPermission") &&
                navigationParameters.TryGetValue<bool>("RequestNotificationPermission",
                    out var requestNotificationPermission) &&
                requestNotificationPermission)
            {
                // Not awaited, so navigating back finishes without waiting for the system prompt.
                RequestAndUpdateDevicePermissionAndForget();
            }
            else
            {
                await UpdateDevicePermissionAsync();
            }
        }
        
        /// <summary>
        /// Runs as async void from the life-cycle callback; SwallowException keeps a failed
        /// permission read from escaping, where nothing could catch it.
        /// </summary>
        public async void OnResume()
        {
            await UpdateDevicePermissionAsync().SwallowException();
        }

        /// <summary>
        /// Nothing to do when the app goes to the background; the state is re-read on resume
        /// instead.
        /// </summary>
        public void OnSleep()
        {
        }

        /// <summary>
        /// Shared by navigation, resume and the permission request; it only updates
        /// IsNotificationsEnabled, which raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        private async Task UpdateDevicePermissionAsync()
        {
            IsNotificationsEnabled = await notificationService.HasDevicePermissionAsync();
        }

        /// <summary>
        /// This is fire-and-forget, so navigation back completes without waiting on the system
        /// prompt. A failed request is swallowed, as its exception would escape this async void
        /// method; the finally block refreshes IsNotificationsEnabled either way.
        /// </summary>
        private async void RequestAndUpdateDevicePermissionAndForget()
        {
            try
            {
                await notificationService.RequestDevicePermissionAsync(true).SwallowException();
            }
            finally
            {
                await UpdateDevicePermissionAsync();
            }
        }

        private async Task UpdateRiderProfileRecommendedMaintenance(bool appDisabled)
        {
            var profile = await riderProfileServiceClient.GetRiderProfile(false);
            if (profile == null)
            {
                return;
            }
            if (profile.NotifyRecommendedMaintenance == null)
            {
                profile.NotifyRecommendedMaintenance = new NotificationPreferences();
            }
            profile.NotifyRecommendedMaintenance.AppDisabled = appDisabled;
            await riderProfileServiceClient.UpdateRiderProfile(profile, null);
        }

        /// <summary>
        /// Sends one analytics event per changed flag. For example, newValue true, group "Riding"
        /// and type "EMAIL" produce attributes Group = "Riding" and Value = "EMAIL - CHECKED".
        /// </summary>
        private void LocalyticsTag(bool newValue, string group, string type)
        {
            var attributes = new Dictionary<string, string>
            {
                { "Group", $"{group}"},
                { "Value", $"{type} - {(newValue ? "CHECKED" : "UNCHECKED")}" }
            };
            App.Localytics.TagEvent(AnalyticsEventTags.NotificationPreferences.NotificationPrefChanged, attributes);
        }

        /// <summary>
        /// Flips the email flag on the group in NotificationsGroup whose GroupName matches the
        /// argument, so the bound instance is changed even if the argument is a different object.
        /// The new value is then tagged and the whole profile is saved.
        /// </summary>
        private async Task UpdateEmailPreference(NotificationPreferencesGroup notificationSettings)
        {
            // With duplicate group names, only the first match is read and written.
            NotificationsGroup.FirstOrDefault(x => x.GroupName == notificationSettings.GroupName).EmailNotificationsEnabled = !NotificationsGroup.FirstOrDefault(x => x.GroupName == notificationSettings.GroupName).EmailNotificationsEnabled;
            LocalyticsTag(NotificationsGroup.FirstOrDefault(x => x.GroupName == notificationSettings.GroupName).EmailNotificationsEnabled, notificationSettings.GroupName, "EMAIL");
            await UpdateRiderProfileNotificationSettings();
        }
        
        /// <summary>
        /// Same flow as UpdateEmailPreference, but for the in-app flag, tagged as "NOTIFICATION".
        /// </summary>
        private async Task UpdateAppPreference(NotificationPreferencesGroup notificationSettings)
        {
            NotificationsGroup.FirstOrDefault(x => x.GroupName == notificationSettings.GroupName).AppNotificationsEnabled = !NotificationsGroup.FirstOrDefault(x => x.GroupName == notificationSettings.GroupName).AppNotificationsEnabled;
            LocalyticsTag(NotificationsGroup.FirstOrDefault(x => x.GroupName == notificationSettings.GroupName).AppNotificationsEnabled, notificationSettings.GroupName, "NOTIFICATION");
            await UpdateRiderProfileNotificationSettings();
        }

        /// <summary>
        /// A group-level toggle copies the argument's GroupEnabled into both the app and the email
        /// flag of the matching group. For example, GroupEnabled false turns both off. It then tags
        /// both channels and saves.
        /// </summary>
        private async Task UpdateGroupPreference(NotificationPreferencesGroup settings)
        {
            NotificationsGroup.FirstOrDefault(x => x.GroupName == settings.GroupName).AppNotificationsEnabled = settings.GroupEnabled;
            NotificationsGroup.FirstOrDefault(x => x.GroupName == settings.GroupName).EmailNotificationsEnabled = settings.GroupEnabled;
            LocalyticsTag(settings.GroupEnabled, settings.GroupName, "NOTIFICATION");
            LocalyticsTag(settings.GroupEnabled, settings.GroupName, "EMAIL");
            await UpdateRiderProfileNotificationSettings();
        }
        
        /// <summary>
        /// Writes one group's flags into the profile's preference list for the current app SKU,
        /// once per setting Type in the group. An existing entry for that Type gets a new
        /// NotificationPreferences object; a missing one is appended.
        /// </summary>
        private void UpdateOrCreatePreferences(NotificationPreferencesGroup notificationPrefGroup)
        {
            foreach (var setting in notificationPrefGroup)
            {
                // The null-conditional chain tolerates a missing profile, settings list, app entry
                // or preference list and then takes the append branch. That branch assumes
                // SetupNotifications has already created the app entry and its list.
                if (RiderProfile?.Settings?
                        .FirstOrDefault(x => x.AppType == AppConfig.AppSku.ToString())?.NotificationPreferences?
                        .FirstOrDefault(y => y.Type == setting.Type) is NotificationPreferenceSetting currentPref)
                {
                    // Mapping from group flags to stored preferences: when GroupEnabled is true,
                    // AppDisabled is the inverse of AppNotificationsEnabled and Email follows
                    // EmailNotificationsEnabled. For example, app off and email on give
                    // AppDisabled true and Email true. When GroupEnabled is false, the result is
                    // always AppDisabled true and Email false.
                    this.RiderProfile.Settings.FirstOrDefault(x => x.AppType == AppConfig.AppSku.ToString())
                        .NotificationPreferences
                        .FirstOrDefault(y => y.Type == setting.Type)
                        .Preference = new NotificationPreferences()
                    {
                        AppDisabled = notificationPrefGroup.GroupEnabled
                            ? !notificationPrefGroup.AppNotificationsEnabled
                            : true,
                        Email = notificationPrefGroup.GroupEnabled
                            ? notificationPrefGroup.EmailNotificationsEnabled
                            : false
                    };
                }
                else
                {
                    this.RiderProfile.Settings.FirstOrDefault(x => x.AppType == AppConfig.AppSku.ToString())
                        .NotificationPreferences.Add(new NotificationPreferenceSetting()
                        {
                            Type = setting.Type,                            
                            Preference = new NotificationPreferences()
                                {
                                    AppDisabled = notificationPrefGroup.GroupEnabled ? !notificationPrefGroup.AppNotificationsEnabled : true,
                                    Email = notificationPrefGroup.GroupEnabled ? notificationPrefGroup.EmailNotificationsEnabled : false
                                }
                        });
                }
            }
        }

        /// <summary>
        /// Common save path for all three toggle handlers. It pushes every group, not just the
        /// changed one, into the profile, then sends the full profile to the service.
        /// </summary>
        private async Task UpdateRiderProfileNotificationSettings()
        {
            try
            {
                NotificationsGroup.ForEach(x =>
                {
                    UpdateOrCreatePreferences(x);
                });
                
                // Recomputes each group's switch as "any channel on". For example, app false and
                // email true give GroupEnabled true, and both false give false.
                NotificationsGroup.ForEach(x =>
                {
                    x.GroupEnabled = x.AppNotificationsEnabled || x.EmailNotificationsEnabled;
                });
                
                // Sends the in-memory RiderProfile, which UpdateOrCreatePreferences has just
                // edited in place.
                await riderProfileServiceClient.UpdateRiderProfile(RiderProfile, null);
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Error updating preferences");
            }
        }
        
        private void OnRiderProfileChanged()
        {
            SetupNotifications();
        }

        /// <summary>
        /// The loading dialog brackets the update; HideLoading in finally hides it even if the
        /// update throws.
        /// </summary>
        private async Task OnUpdateGroupAsync(NotificationPreferencesGroup notifGroup)
        {
            try
            {
                userDialogs.ShowLoading();
                await UpdateGroupPreference(notifGroup);
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }
        
        /// <summary>
        /// Same loading-dialog wrapper around the email-only toggle.
        /// </summary>
        private async Task OnUpdateEmailPreferenceGroupAsync(NotificationPreferencesGroup notificationPreferencesGroup)
        {
            try
            {
                userDialogs.ShowLoading();
                await UpdateEmailPreference(notificationPreferencesGroup);
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }
        
        /// <summary>
        /// Same loading-dialog wrapper around the in-app-only toggle.
        /// </summary>
        private async Task OnUpdateNotificationPreferenceGroupAsync(NotificationPreferencesGroup notificationPreferencesGroup)
        {
            try
            {
                userDialogs.ShowLoading();
                await UpdateAppPreference(notificationPreferencesGroup);                
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Opens the permission confirmation popup with no parameter. The permission request itself
        /// happens in OnNavigatingBackTo when the popup returns with RequestNotificationPermission
        /// set to true.
        /// </summary>
        private Task OnEnableNotificationsAsync()
        {
            return navigationService.NavigateToPopup<NotificationPermissionConfirmationPopupPageModel>(null);
        }

        /// <summary>
        /// Pops this page; both arguments are passed as null and false.
        /// </summary>
        private async Task OnBackAsync()
        {
            await navigationService.GoBack(null, false);
        }

        /// <summary>
        /// Normalizes the profile, then builds every category list. Each entry takes the stored
        /// Preference for its Type from the current app's preference list, or a fresh
        /// NotificationPreferences when no entry of that Type exists. Nothing happens without a
        /// profile.
        /// </summary>
        private void SetupNotifications()
        {
            var riderProfile = RiderProfile;
            var groupEnabled = false;

            if (riderProfile == null)
            {
                return;
            }
            
            // The following steps guarantee the profile has a Settings list, an entry for the
            // current app SKU and a non-null preference list. UpdateOrCreatePreferences relies on
            // this later.
            if(riderProfile.Settings == null)
            {
                riderProfile.Settings = new List<ProfileNotificationSettings>();
            }
            
            if (!riderProfile.Settings.Exists(x => x.AppType == AppConfig.AppSku.ToString()))
            {
                riderProfile.Settings.Add(new ProfileNotificationSettings()
                        {
                            AppType = AppConfig.AppSku.ToString(),                    
                            NotificationPreferences = new List<NotificationPreferenceSetting>()
                        });
            }

            // A null preference list is treated as having no saved choices: it is replaced with an
            // empty list and every group below starts with GroupEnabled true. An existing list,
            // even an empty one, leaves groupEnabled false.
            if (riderProfile.Settings.FirstOrDefault(x => x.AppType == AppConfig.AppSku.ToString()).NotificationPreferences == null)
            {
                riderProfile.Settings
                    .FirstOrDefault(x => x.AppType == AppConfig.AppSku.ToString())
                    .NotificationPreferences = new List<NotificationPreferenceSetting>();
                groupEnabled = true;
            }
            
            var globalSettings = riderProfile.Settings
                .FirstOrDefault(x => x.AppType == AppConfig.AppSku.ToString()).NotificationPreferences;

            // With location alerts on, the security list is replaced with three entries. The
            // Geofence entry has no name or description but still carries a Type and stored
            // preferences.
            if (featureService.IsLocationAlertsEnabled())
            {
                NewSecuritySettings = new List<NotificationSettingModel>
                {
                    new NotificationSettingModel()
                    {
                        SettingName = StringResources.NotificationsBumpAlertName,
                        Description = StringResources.NotificationsBumpAlertMessage,
                        Type = NotificationTypeEnum.BumpAlert,
                        Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.BumpAlert) ==
                        null? new NotificationPreferences() :
                        globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.BumpAlert)
                            .Preference
                    },
                    new NotificationSettingModel()
                    {
                        SettingName = StringResources.NotificationsLocationAlertName,
                        Description = StringResources.NotificationsLocationAlertMessage,
                        Type = NotificationTypeEnum.GeofenceBreach,
                        Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.GeofenceBreach) == null ? new NotificationPreferences()
                        : globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.GeofenceBreach)
                             .Preference
                    },
                    new NotificationSettingModel()
                    {
                        Type = NotificationTypeEnum.Geofence,
                        Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.Geofence) == null ? new NotificationPreferences() :
                            globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.Geofence)
                                .Preference
                    }
                };
            }
            
            // Ignition entries are appended to NewSecuritySettings, so with location alerts off
            // they go into the list left by earlier runs or by the constructor.
            if (featureService.IsIgnitionSecurityEnabled())
            {
                var securityNotification = new NotificationSettingModel()
                {
                    SettingName = StringResources.NotificationsIgnitionSecurityName,
                    Description = StringResources.NotificationsIgnitionSecurityMessage,
                    Type = NotificationTypeEnum.IgnitionSecurityUpdated,
                    Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.IgnitionSecurityUpdated) == null ? new NotificationPreferences()
                        : globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.IgnitionSecurityUpdated)
                            .Preference
                };
                NewSecuritySettings.Add(securityNotification);

                var updateFailedNotification = new NotificationSettingModel()
                {
                    Type = NotificationTypeEnum.IgnitionSecurityUpdateFailed,
                    Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.IgnitionSecurityUpdateFailed) == null ? new NotificationPreferences() :
                        globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.IgnitionSecurityUpdateFailed)
                            .Preference
                };
                NewSecuritySettings.Add(updateFailedNotification);
            }
            
            // SecuritySettings and NewSecuritySettings now refer to the same list object.
            SecuritySettings = NewSecuritySettings;

            // A new empty list is assigned first, which raises PropertyChanged; the entries added
            // after this do not raise it again.
            MaintenanceSettings = new List<NotificationSettingModel>();
            
            // The diagnostic trouble code entry is listed first, and only when the selected garage
            // member is a Vehicle whose ModelId is non-empty and does not start with "N25S".
            if (garageService.SelectedGarageMember is Vehicle vehicle)
            {
                if (!string.IsNullOrEmpty(vehicle.ModelId) && !vehicle.ModelId.StartsWith("N25S"))
                {
                    var diagTroubleCode = new NotificationSettingModel()
                    {
                        SettingName = StringResources.NotificationsDiagnosticAlertName,
                        Description = StringResources.NotificationsDiagnosticAlertMessage,
                        Type = NotificationTypeEnum.DiagnosticTroubleCode,
                        Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.DiagnosticTroubleCode) == null ? new NotificationPreferences() : globalSettings
                            .FirstOrDefault(x => x.Type == NotificationTypeEnum.DiagnosticTroubleCode)
                            .Preference
                    };
                    MaintenanceSettings.Add(diagTroubleCode);
                }
            }

            // Four maintenance entries always follow. The OtaUpdate entry has no name or
            // description, like the other unnamed entries above.
            var maintenanceSettings = new List<NotificationSettingModel>()
            {
                new NotificationSettingModel()
                {
                    SettingName = StringResources.NotificationsBatteryLowAlertName,
                    Description = StringResources.NotificationsBatteryLowAlertMessage,
                    Type = NotificationTypeEnum.LowBattery,
                    Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.LowBattery) == null ? new NotificationPreferences() :
                        globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.LowBattery)
                            .Preference
                },
                new NotificationSettingModel()
                {
                    SettingName = StringResources.NotificationsBatteryCriticalAlertName,
                    Description = StringResources.NotificationsBatteryCriticalAlertMessage,
                    Type = NotificationTypeEnum.PreHibernationAlert,
                    Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.PreHibernationAlert) ==
                        null ? new NotificationPreferences(): 
                        globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.PreHibernationAlert)
                            .Preference
                },
                new NotificationSettingModel()
                {
                    SettingName = StringResources.NotificationsMaintenanceAlertName,
                    Description = StringResources.NotificationsMaintenanceAlertMessage,
                    Type = NotificationTypeEnum.MileageBasedMaintenance,
                    Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.MileageBasedMaintenance) == null? new NotificationPreferences() :
                        globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.MileageBasedMaintenance)
                            .Preference
                },
                new NotificationSettingModel()
                {
                    Type = NotificationTypeEnum.OtaUpdate,
                    Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.OtaUpdate) == null? new NotificationPreferences() :
                        globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.OtaUpdate)
                            .Preference
                }
            };

            MaintenanceSettings.AddRange(maintenanceSettings);
            
            // Riding holds a single ride summary entry.
            RidingSettings = new List<NotificationSettingModel>
            {
                new NotificationSettingModel()
                {
                    SettingName = StringResources.NotificationsRideSummaryAlertName,
                    Description = StringResources.NotificationsRideSummaryAlertMessage,
                    Type = NotificationTypeEnum.PostRideReport,
                    Preferences = globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.PostRideReport) ==
                    null ? new NotificationPreferences() :
                    globalSettings.FirstOrDefault(x => x.Type == NotificationTypeEnum.PostRideReport).Preference
                }
            };
            
            // Riding is always first. The security group is added only with location alerts on, so
            // ignition entries have no group without it. Maintenance is always last.
            var notificationsGroup = new List<NotificationPreferencesGroup>
            {
                new NotificationPreferencesGroup(StringResources.NotificationRidingCategoryTitle, RidingSettings, false, groupEnabled)
                    {
                        AutomationId = "RidesGroup"
                    }
            };

            if (featureService.IsLocationAlertsEnabled())
            {
                notificationsGroup.Add(new NotificationPreferencesGroup(StringResources.NotificationSecurityCategoryTitle, SecuritySettings, false, groupEnabled)
                {
                    AutomationId = "SecurityGroup"
                });
            }

            notificationsGroup.Add(new NotificationPreferencesGroup(StringResources.NotificationMaintenanceCategoryTitle, MaintenanceSettings, false, groupEnabled)
            {
                AutomationId = "MaintenanceGroup"
            });

            // Assigning a new list raises PropertyChanged for NotificationsGroup, which is what
            // publishes the whole rebuilt set to the view.
            NotificationsGroup = notificationsGroup;
        }
    }
}
