/*
 * Backs the app's side menu: each menu entry is a CommandEx that tags an analytics event and then
 * opens a modal page, a popup or an external URL through the navigation service, and several
 * entries pick their target by whether the user is signed in. Initialize is meant to run when the
 * menu is shown: it refreshes the signed-in user's email and preview flag, builds the two
 * email-feedback commands that ShowEmailCommand chooses between, and honours a one-shot redirect
 * flag kept by the configuration service. Event-hub subscriptions made in the constructor react on
 * the UI thread to sign-in changes, EULA requests and notifications opened from the background.
 * Login and logout reuse the inherited commands, wrapped with menu analytics.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Notifications;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using IMessagingService = DalleVik.Portable.Services.IMessagingService;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Inherits from LoginPageModel, whose login and logout commands are overridden below;
    /// AuthenticationService, eventHub, RefreshPageModel and NavigateToModal used here are not
    /// declared in this class.
    /// </summary>
    public class SideDrawerPageModel : LoginPageModel, IEnableLogger
    {
        private readonly ISingletonRepository<User> userRepository;
        /// <summary>
        /// Holds the IAuthStateService argument, not the IAuthenticationService handed to the base;
        /// SetUserProperties and the email helper read the current user from this one, while the
        /// menu commands test sign-in through the inherited AuthenticationService.
        /// </summary>
        private readonly IAuthStateService authenticationService;
        private readonly INavigationService navigationService;
        private readonly DeviceInformationServiceBase device;
        private readonly IConfigurationService configService;
        private readonly IMessagingService messagingService;
        private readonly IUserDialogs dialogService;
        private readonly IGarageService garageService;
        /// <summary>
        /// Invoked on every email-feedback tap, so each tap works with a fresh
        /// ExternalContactViewModel.
        /// </summary>
        private readonly Func<ExternalContactViewModel> externalContactViewModelFactory;
        private readonly IRideTypeService rideTypeService;
        private readonly IXamarinEssentialsService xeService;

        /// <summary>
        /// Replaced with a new instance every time SetEmailHelper runs.
        /// </summary>
        private EmailHelper emailHelper;
        /// <summary>
        /// Backing fields for the menu commands; each property creates its command on first read
        /// and returns the same instance afterwards, so a binding keeps one stable object.
        /// </summary>
        private CommandEx addVehicleCommand;
        private CommandEx showSettingsCommand;
        private CommandEx showAccountProfileCommand;
        private CommandEx showMapDownloadCommand;
        private CommandEx showSharedItemsCommand;
        private CommandEx showNotificationsCommand;
        private CommandEx showFeedbackCommand;
        private CommandEx showHelpCommand;
        private CommandEx showWhatsNewCommand;
        /// <summary>
        /// Unlike the others, these two are not created on first read: only SetEmailHelper assigns
        /// them, and ShowEmailCommand returns one of them.
        /// </summary>
        private CommandEx showEmailFeedbackCommand;
        private CommandEx showEmailFeedbackErrorCommand;
        private CommandEx showShoppingCommand;
        private CommandEx showRentalsCommand;
        private CommandEx showSyroVioRidersGroupCommand;
        private CommandEx showFinanceCommand;
        private CommandEx showInsuranceCommand;
        private CommandEx loginCommand;
        private CommandEx logoutCommand;
        private CommandEx scheduleServiceCommand;

        private bool showDebugInfo;
        private IFeatureService featureService;
        private bool isPreviewFeatureUser;
        private bool isPresented;
        private INotificationService notificationService;
        /// <summary>
        /// Starts empty so bindings show no email until SetUserProperties assigns one.
        /// </summary>
        private string userEmail = string.Empty;

        public SideDrawerPageModel(
            IAuthenticationService authenticationService,
            IAuthStateService authStateService,
            IConfigurationService configService,
            DeviceInformationServiceBase device,
            IFeatureService featureService,
            ISingletonRepository<User> userRepository,
            IMessagingService messagingService,
            IUserDialogs dialogService,
            IRideTypeService rideTypeService,
            INotificationService notificationService,
            IEventHub eventHub,
            INavigationService navigationService,
            IGarageService garageService,
            IXamarinEssentialsService xeService,
            Func<ExternalContactViewModel> externalContactViewModelFactory)
            : base(authenticationService, eventHub)
        {
            this.userRepository = userRepository;
            this.authenticationService = authStateService;
            this.navigationService = navigationService;
            this.xeService = xeService;
            this.device = device;
            this.FeatureService = featureService;
            this.configService = configService;
            this.messagingService = messagingService;
            this.dialogService = dialogService;
            this.rideTypeService = rideTypeService;
            this.NotificationService = notificationService;
            this.garageService = garageService;
            this.externalContactViewModelFactory = externalContactViewModelFactory;

            // Runs after the base constructor has received the event hub, so the subscriptions
            // have a hub to register with.
            this.SubscribeToMessages();
        }

        #region Properties

        /// <summary>
        /// Only the constructor writes this; PropertyChanged is raised only when a different
        /// instance is assigned.
        /// </summary>
        public IFeatureService FeatureService
        {
            get => this.featureService;
            private set
            {
                if (object.Equals(this.featureService, value))
                {
                    return;
                }

                this.featureService = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsPreviewFeatureUser
        {
            get => this.isPreviewFeatureUser;
            private set
            {
                if (this.isPreviewFeatureUser == value)
                {
                    return;
                }

                this.isPreviewFeatureUser = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Bindable open/closed state of the drawer; the equality check stops repeated assignments
        /// of the same value from raising PropertyChanged again.
        /// </summary>
        public bool IsPresented
        {
            get => this.isPresented;
            set
            {
                if (this.isPresented == value)
                {
                    return;
                }

                this.isPresented = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Re-reads the configured SKU on each access.
        /// </summary>
        public bool AppSkuIsIND => AppConfig.AppSku == AppSku.IND;

        public INotificationService NotificationService
        {
            get => this.notificationService;
            private set
            {
                if (object.Equals(this.notificationService, value))
                {
                    return;
                }

                this.notificationService = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Evaluated on every read: a device that can send email gets the composer command, any
        /// other gets the command that shows an error alert. Both fields are set only in
        /// SetEmailHelper, so Initialize must have completed before this is bound.
        /// </summary>
        public CommandEx ShowEmailCommand => this.messagingService.CanDoEmailMessaging() ? this.showEmailFeedbackCommand : this.showEmailFeedbackErrorCommand;

        public CommandEx ShowFeedbackCommand => this.showFeedbackCommand ?? (this.showFeedbackCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemFeedback } });
            await this.navigationService.NavigateToModal<FeedbackListPageModel>();
        }));

        public CommandEx ScheduleServiceCommand => this.scheduleServiceCommand ?? (this.scheduleServiceCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemScheduleService } });
            // A guest is sent to this base RideReady address unchanged.
            var url = AppConfig.RideReadyUrl;

            if (AuthenticationService.IsUserAuthenticated)
            {
                // Only garage members that are Vehicle instances are counted.
                var userVehicles = garageService.GarageMembers.OfType<Vehicle>();

                var vehicleCount = userVehicles.Count();

                switch (vehicleCount)
                {
                    // With exactly one vehicle its Guid goes into the query and vehicle selection
                    // is skipped, giving the base address plus
                    // /appointment/create?vehicleid=<guid>&skipVehicleSelection=true; with zero or
                    // several vehicles the user lands on /appointment/create/ and chooses there.
                    case 1:
                        var skipPageNavVehicle = userVehicles.ToList()[0];
                        url = $"{url}/appointment/create?vehicleid={skipPageNavVehicle.Guid}&skipVehicleSelection=true";
                        break;
                    case 0:
                        url = $"{url}/appointment/create/";
                        break;
                    default:
                        url = $"{url}/appointment/create/";
                        break;
                }
            }

            await this.navigationService.NavigateToExternalUri(url);
        }));

        public CommandEx ShowHelpCommand => this.showHelpCommand ?? (this.showHelpCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemHelp } });
            // The help address follows the ride type current at tap time, not the one current when
            // the command was created.
            var url = AppConfig.GetHelpUrl(this.rideTypeService.CurrentRideType);
            await this.navigationService.NavigateToExternalUri(url);
        }));

        public CommandEx ShowWhatsNewCommand => this.showWhatsNewCommand ?? (this.showWhatsNewCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemWhatsNew } });
            await this.navigationService.NavigateToExternalUri(AppConfig.WhatsNewUrl);
        }));

        public CommandEx ShowSettingsCommand => this.showSettingsCommand ?? (this.showSettingsCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemSettings } });

            await this.navigationService.NavigateToModal<SettingsPageModel>();
        }));

        public CommandEx ShowAccountProfileCommand => this.showAccountProfileCommand ?? (this.showAccountProfileCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemProfile } });

            // Signed-in users see their customer profile; guests get the guest profile page.
            if (this.AuthenticationService.IsUserAuthenticated)
            {
                await this.NavigateToModal<CustomerProfilePageModel>();
            }
            else
            {
                await this.navigationService.NavigateToModal<ProfileGuestPageModel>();
            }
        }));

        public CommandEx ShowMapDownloadCommand => this.showMapDownloadCommand ?? (this.showMapDownloadCommand = new CommandEx(async () =>
        {
            await this.navigationService.NavigateToModal<OfflineMapListAllPageModel>();
        }));

        public CommandEx ShowSharedItemsCommand => this.showSharedItemsCommand ?? (this.showSharedItemsCommand = new CommandEx(async () =>
        {
            // Just check if the user is authenticated
            if (this.AuthenticationService.IsUserAuthenticated)
            {
                // Signed-in users reach the sharing page; no analytics event is tagged for this
                // entry.
                await this.navigationService.NavigateToModal<SharePageModel>();
            }
            else
            {
                // Guests go through this class's LoginCommand override, so the side-menu log-in
                // event is tagged instead of a shared-items one.
                this.LoginCommand.Execute(null);
            }
        }));

        public CommandEx ShowNotificationsCommand => this.showNotificationsCommand ?? (this.showNotificationsCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemNotifications } });

            // Guests get the guest profile page rather than the notifications list.
            if (this.AuthenticationService.IsUserAuthenticated)
            {
                await this.navigationService.NavigateToModal<NotificationsPageModel>();
            }
            else
            {
                await this.NavigateToModal<ProfileGuestPageModel>();
            }
        }));

        public CommandEx ShowShoppingCommand => this.showShoppingCommand ?? (this.showShoppingCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemShopping } });
            await this.navigationService.NavigateToExternalUri(AppConfig.ShoppingUrl);
        }));

        public CommandEx ShowRentalsCommand => this.showRentalsCommand ?? (this.showRentalsCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemRentals } });
            // The rentals address is looked up by the current app SKU at tap time.
            await this.NavigateToExternalUri(AppConfig.RentalsUrls[AppConfig.AppSku]);
        }));

        public CommandEx ShowSyroVioRidersGroupCommand => this.showSyroVioRidersGroupCommand ?? (this.showSyroVioRidersGroupCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemSyroVioRidersGroup } });
            await this.navigationService.NavigateToExternalUri(AppConfig.SyroViosRidersGroupUrl);
        }));

        public CommandEx ShowFinanceCommand => this.showFinanceCommand ?? (this.showFinanceCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemFinance } });
            await this.navigationService.NavigateToExternalUri(AppConfig.FinanceUrl);
        }));

        public CommandEx ShowInsuranceCommand => this.showInsuranceCommand ?? (this.showInsuranceCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemInsurance } });
            await this.navigationService.NavigateToExternalUri(AppConfig.InsuranceUrl);
        }));

        public CommandEx AddVehicleCommand => this.addVehicleCommand ?? (this.addVehicleCommand = new CommandEx(async () =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemAddVehicle } });

            // Guests are routed to login instead of the add-vehicle flow.
            if (this.AuthenticationService.IsUserAuthenticated)
            {
                await this.NavigateToModal<AddVehicleStartPageModel>();
            }
            else
            {
                // Awaiting ExecuteAsync keeps this command busy until the login command finishes;
                // it goes through the override, so the log-in event is tagged too.
                await this.LoginCommand.ExecuteAsync(null);
            }
        }));

        /// <summary>
        /// Tags the menu log-in event, then runs the inherited login command; the base. access
        /// selects the base property, so the call does not recurse into this override.
        /// </summary>
        public override CommandEx LoginCommand => this.loginCommand ?? (this.loginCommand = new CommandEx(() =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemLogIn } });
            base.LoginCommand.Execute(null);
        }));

        /// <summary>
        /// Same wrapping as LoginCommand: tag the log-out event, then delegate to the base
        /// property.
        /// </summary>
        public override CommandEx LogoutCommand => this.logoutCommand ?? (this.logoutCommand = new CommandEx(() =>
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SideMenu.TapSideMenuItem, new Dictionary<string, string> { { "Item", StringResources.SideDrawerPageListItemLogOut } });
            base.LogoutCommand.Execute(null);
        }));

        /// <summary>
        /// Builds a new command on each read; running it shows an OS-version warning popup or the
        /// welcome walkthrough.
        /// </summary>
        public CommandEx ShowTutorialCommand => new CommandEx(() => this.ShowWalkThroughOrOsLevelWarning());

        /// <summary>
        /// True on any non-iOS platform, and on iOS only below major version 18; for example iOS 17
        /// gives true and iOS 18 gives false.
        /// </summary>
        public bool ShowWalkthrough => !Equals(this.xeService.DevicePlatform, DevicePlatform.iOS) || this.xeService.MajorPlaformVersion < 18;

        public string UserEmail
        {
            get => this.userEmail;
            private set
            {
                // Ordinal comparison, so an email that differs only in letter case still counts as
                // new and raises PropertyChanged.
                if (string.Equals(this.userEmail, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.userEmail = value;
                this.RaisePropertyChanged();
            }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Refreshes menu state each time it is awaited, in this order: user properties, email
        /// helper (which waits for the device user), screen tag, then the optional redirect.
        /// </summary>
        public async Task Initialize()
        {
            this.Log().Debug("SideDrawerPageModel.Initialize");
            // Raised by name because IsUserAuthenticated is not declared in this class; bindings
            // re-read the sign-in state.
            this.RaisePropertyChanged("IsUserAuthenticated");

            if (this.AuthenticationService.IsUserAuthenticated)
            {
                this.SetUserProperties();
            }
            else
            {
                this.ResetUserProperties();
            }

            await this.SetEmailHelper();

            App.Localytics.TagScreen("App Menu");

            // A missing configuration counts as no redirect. The flag is cleared after navigating,
            // so the notifications page opens only once for each time the flag is set.
            if (this.configService.CurrentConfiguration?.RedirectOnAppLaunch ?? false)
            {
                await this.navigationService.NavigateToModal<NotificationsPageModel>();
                this.configService.ApplyChanges(c => c.RedirectOnAppLaunch = false);
            }
        }

        /// <summary>
        /// Tests the lower threshold first, so a version below both MinOsVersion and
        /// NextMinOsVersion gets only the final-version warning, a version at or above MinOsVersion
        /// but below NextMinOsVersion gets the upcoming-deadline warning, and any other version
        /// opens the walkthrough modal.
        /// </summary>
        private async Task ShowWalkThroughOrOsLevelWarning()
        {
            if (this.xeService.MajorPlaformVersion < AppConfig.MinOsVersion)
            {
                var platform = this.xeService.DevicePlatform.ToString();
                // The popup shows platform name and major version, e.g. platform "iOS" at version
                // 15 reads "iOS 15".
                var osVersion = $"{platform} {this.xeService.MajorPlaformVersion}";

                // The popup's confirm button just pops the popup; the page text is filled with the
                // OS string and the app's display name.
                var uiLevelErrorParameters = new NavigationParameters
                {
                    { "ConfirmCommand", new CommandEx(async () => await this.navigationService.PopPopupAsync())},
                    { "PageTitle", StringResources.OSFinalVersionWarningTitle },
                    { "IconSource", "IconWarningTriangle.png" },
                    { "IconScale", 2.0 },
                    { "PageText", string.Format(StringResources.OSFinalVersionWarningText, osVersion, AppConfig.AppDisplayName) },
                    { "LinkLabelText", StringResources.OSFinalVersionWarningLinkText },
                    { "LinkLabelUrl", "https://devices.example/supported-devices/" }
                };

                await this.navigationService.NavigateToPopup<RideCommandDefaultPopupPageModel>(uiLevelErrorParameters);
            }
            else if (this.xeService.MajorPlaformVersion < AppConfig.NextMinOsVersion)
            {
                var platform = this.xeService.DevicePlatform.ToString();
                var osVersion = $"{platform} {this.xeService.MajorPlaformVersion}";

                // The page text takes four arguments: NextMinOsVersionDate written as full month
                // name, two-digit day and four-digit year, the app name, the OS string, and the
                // app name again.
                var uiLevelErrorParameters = new NavigationParameters
                {
                    { "ConfirmCommand", new CommandEx(async () => await this.navigationService.PopPopupAsync())},
                    { "PageTitle", StringResources.OSUpcomingFinalVersionWarningTitle },
                    { "IconSource", "IconWarningTriangle.png" },
                    { "IconScale", 2.0 },
                    { "PageText", string.Format(StringResources.OSUpcomingFinalVersionWarningText, AppConfig.NextMinOsVersionDate.ToString("MMMM dd, yyyy"), AppConfig.AppDisplayName, osVersion, AppConfig.AppDisplayName) },
                    { "LinkLabelText", StringResources.OSFinalVersionWarningLinkText },
                    { "LinkLabelUrl", "https://devices.example/supported-devices/" }
                };

                await this.navigationService.NavigateToPopup<RideCommandDefaultPopupPageModel>(uiLevelErrorParameters);
            }
            else
            {
                // Supported OS: the welcome walkthrough opens with the modal-presentation
                // parameter.
                await this.navigationService.NavigateToModal<WelcomeIntroPageModel>(PresentPageAsModalNavParam, true);
            }
        }

        private void ResetUserProperties()
        {
            // Clears the email shown for a guest.
            this.UserEmail = string.Empty;
        }

        /// <summary>
        /// Creates a new helper on each call and waits for it to load the device user before its
        /// address, subject and body are read.
        /// </summary>
        private async Task SetEmailHelper()
        {
            this.emailHelper = new EmailHelper(this.configService, this.device, this.userRepository, this.authenticationService, this.rideTypeService);
            await this.emailHelper.InitializeDeviceUser();
            // The command below captures this model, so every later tap sends the content read
            // here until Initialize runs again.
            var emailModel = new ExternalContactModel
            {
                EmailAddress = this.emailHelper.EmailToAddress,
                EmailSubject = this.emailHelper.EmailSubject,
                MessageBody = this.emailHelper.EmailBody,
            };

            this.showEmailFeedbackCommand = new CommandEx(async () =>
            {
                // A fresh view model per tap receives the captured model and opens the email
                // composer through its own command.
                var email = this.externalContactViewModelFactory.Invoke();
                email.ExternalContactModel = emailModel;
                await email.NavigateToEmailCommand.ExecuteAsync(null);
            }, null, "Show SendAppFeedback");

            this.showEmailFeedbackErrorCommand = new CommandEx(async () =>
            {
                // Shown when the device cannot send email.
                await this.dialogService.AlertAsync(StringResources.GlobalAlertFeedbackListPageErrorMessage, StringResources.GlobalAlertFeedbackListPageErrorTitle, StringResources.OkString);
            });
        }

        private void SetUserProperties()
        {
            // When there is no current user, both properties keep their previous values; a missing
            // profile or email gives an empty string.
            var authInfo = this.authenticationService.CurrentAuthenticatedUser;
            if (authInfo != null)
            {
                this.IsPreviewFeatureUser = authInfo.IsPreviewFeatureUser();
                this.UserEmail = authInfo?.Profile?.Email ?? string.Empty;
            }
        }

        private async Task ShowEulaModal(Eula eula, bool isEulaRequired)
        {
            // The EULA and the required flag travel to the modal as an object array of navigation
            // parameters.
            object[] parameters = { eula, isEulaRequired };
            await this.NavigateToModal<EulaWebViewPageModel>(parameters, false);
        }

        private void SubscribeToMessages()
        {
            // Any sign-in or sign-out reruns the inherited refresh command so menu items bound to
            // auth state update.
            this.eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(_ =>
            {
                this.RefreshPageModel.Execute(null);
            });

            this.eventHub.SubscribeOnUiThread<ShowEulaMessage>(async msg =>
            {
                // EULA requests arriving from the hub are always shown as required.
                await this.ShowEulaModal(msg.Eula, true);
            });

            this.eventHub.SubscribeOnUiThread<NotificationReceivedMessage>(async msg =>
            {
                // Only notifications opened from the background redirect; clearing
                // RedirectOnAppLaunch afterwards keeps Initialize from opening the notifications
                // page a second time.
                if (msg.FromBackground)
                {
                    await this.navigationService.NavigateToModal<NotificationsPageModel>();
                    this.configService.ApplyChanges(c => c.RedirectOnAppLaunch = false);
                }
            });
        }

        #endregion
    }
}
