/*
 * Page model for a garage list screen that exposes the garage service's members for binding, split
 * into members tied to this app's SKU and off-brand ones. Most list properties are computed on
 * each read from the garage and alert services instead of being stored, so refreshing the view
 * means raising PropertyChanged. OnNavigatingTo reads optional navigation flags, OnLoading
 * subscribes to service events on the main thread, and OnClosing detaches them again. Selecting a
 * member runs under a mutex and either goes back, opens the garage home page, or offers to launch
 * a differently branded app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using Splat;
using Acr.UserDialogs;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Exceptions;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Helpers;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Inherits from LoginPageModel, which supplies the AuthenticationService and LoginCommand used
    /// when adding a vehicle.
    /// </summary>
    public class GarageListPageModel : LoginPageModel
    {

        readonly IUserDialogs dialogService;
        readonly IGarageService garageService;
        readonly INavigationService navigationService;
        readonly ILocalyticsXamarinForms localyticsXamarinForms;
        readonly IActiveAlertStateService activeAlertStateService;
        readonly IThreadInvocationHelper threadHelper;
        private readonly IFeatureService featureService;
        CommandEx backButtonCommand;
        CommandEx toggleOffBrandVehiclesCommand;
        CommandEx refreshCommand;
        CommandEx addVehicleCommand;
        IEnumerable<IGarageable> skuGarageMembers = new List<IGarageable>();

        /// <summary>
        /// Backs IsRefreshing; RefreshAsync sets it true for the whole refresh and clears it in its
        /// finally block.
        /// </summary>
        private bool isRefreshExecuting;
        private bool showDebugInfo;
        private bool isPagePresentedModally;
        private bool isHomePageSelectionMode;
        private bool isShowingOffBrandVehicles;
        /// <summary>
        /// Guards SelectGarageMemberAsync; only a lock that WaitAsync reports as acquired is
        /// released afterwards.
        /// </summary>
        readonly SafeMutex safeMutex = new SafeMutex();

        /// <summary>
        /// Like the other flag setters here, it returns early on an unchanged value so bindings see
        /// no redundant change notifications.
        /// </summary>
        public bool IsPagePresentedModally
        {
            get { return isPagePresentedModally; }
            set
            {
                if (isPagePresentedModally == value)
                {
                    return;
                }

                isPagePresentedModally = value;
                RaisePropertyChanged();
            }
        }

        public bool IsHomePageSelectionMode
        {
            get { return isHomePageSelectionMode; }
            set
            {
                if (isHomePageSelectionMode == value)
                {
                    return;
                }

                // Title is computed from this flag, so its change is raised too.
                isHomePageSelectionMode = value;
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get => this.isRefreshExecuting;
            set
            {
                if (this.isRefreshExecuting == value)
                {
                    return;
                }

                this.isRefreshExecuting = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Shows the list title normally and the picker title when the page was opened from
        /// HomePageModel.
        /// </summary>
        public string Title => !this.IsHomePageSelectionMode
            ? StringResources.VehiclesListTitle
            : StringResources.VehiclePickerTitle;

        /// <summary>
        /// Starts true and is cleared once the first OnLoading work on the main thread finishes,
        /// even if that work throws.
        /// </summary>
        private bool isFirstLoading = true;
        public bool IsFirstLoading
        {
            get => isFirstLoading;
            set
            {
                if (isFirstLoading == value)
                    return;

                isFirstLoading = value;
                RaisePropertyChanged();
            }
        }

        public string AddLabelText
        {
            get
            {
                // IND and SLG labels are upper-cased, ORV is left as formatted, and any other SKU
                // gets an empty label.
                switch (AppConfig.AppSku)
                {
                    case AppSku.IND:
                        return string.Format(StringResources.HomePageAddVehicleLabel, StringResources.Bike).ToUpper();
                    case AppSku.ORV:
                        return string.Format(StringResources.HomePageAddVehicleLabel, StringResources.Vehicle);
                    case AppSku.SLG:
                        return string.Format(StringResources.HomePageAddVehicleLabel, StringResources.Slingshot).ToUpper();
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Pink is used only while the feature service reports the vehicle image background feature
        /// as enabled; otherwise the background is transparent.
        /// </summary>
        public Color VehicleImageBackgroundColor => featureService.IsVehicleImageBackgroundEnabled() ? Color.Pink : Color.Transparent;

        /// <summary>
        /// This command and the add, toggle and refresh commands are created on first read and
        /// cached, unlike the two selection commands below, which build a new CommandEx on each
        /// read.
        /// </summary>
        public CommandEx BackButtonCommand => this.backButtonCommand ?? (this.backButtonCommand = new CommandEx(
            () => this.navigationService.GoBack()));

        public CommandEx AddVehicleCommand => addVehicleCommand ?? (addVehicleCommand = new CommandEx(NavigateToAddVehiclePageAsync, null, "Add Vehicle"));

        /// <summary>
        /// The list is rebuilt on every read, so it reflects the garage service and alert state at
        /// that moment.
        /// </summary>
        public IEnumerable<IGarageable> SkuVehicles
        {
            get
            {
                var vinsWithAlerts = ConnectedVehicleActiveAlerts.Select(x => x.Vin);

                // Vehicles with an active alert come first because true sorts above false in a
                // descending order; the sort is stable, so with vehicles A, B, C where only B has
                // an alert the result is B, A, C. Generators are appended afterwards and are never
                // reordered.
                var skuVehicles = new List<IGarageable>(this.garageService.SkuGarageMembers.OfType<Vehicle>()
                                            .OrderByDescending(c => vinsWithAlerts.Contains(c.Vin)));

                skuVehicles.AddRange(this.garageService.SkuGarageMembers.OfType<Generator>());

                return skuVehicles;
            }
        }

        /// <summary>
        /// Builds the whole SkuVehicles list just to test whether it has any element.
        /// </summary>
        public bool HasSkuVehicles => this.SkuVehicles?.Any() == true;

        public bool IsShowingOffBrandVehicles
        {
            get { return this.isShowingOffBrandVehicles; }
            set
            {
                if (this.isShowingOffBrandVehicles == value)
                {
                    return;
                }

                this.isShowingOffBrandVehicles = value;
                // The toggle command is raised as changed along with the flag so its bound state
                // is refreshed.
                this.RaisePropertyChanged(nameof(this.ToggleOffBrandVehiclesCommand));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A null off-brand collection from the service becomes an empty sequence, so the count and
        /// text below get zero instead of null.
        /// </summary>
        public IEnumerable<IGarageable> OffBrandVehicles => this.garageService.OffBrandGarageMembers ?? Enumerable.Empty<IGarageable>();

        public int OffBrandVehiclesCount => this.OffBrandVehicles?.Count() ?? 0;

        public string OffBrandVehicleText =>
            string.Format(StringResources.GarageListPageOtherVehicles, this.OffBrandVehiclesCount);

        /// <summary>
        /// Keeps only geofence breach and bump alerts, matched case-insensitively; with a null
        /// service or no active alerts the result is an empty sequence.
        /// </summary>
        public IEnumerable<ConnectedVehicleActiveAlert> ConnectedVehicleActiveAlerts
        {
            get
            {
                IEnumerable<ConnectedVehicleActiveAlert> connectedVehicleActiveAlert = Enumerable.Empty<ConnectedVehicleActiveAlert>();
                if (activeAlertStateService?.ActiveAlerts.Any() == true)
                {
                    // The Where is lazy, so callers enumerating it see the service's alerts as
                    // they are at enumeration time.
                    connectedVehicleActiveAlert = activeAlertStateService?.ActiveAlerts.Where(c =>
                        c.NotificationType.IsEqualTo(NotificationTypeEnum.GeofenceBreach, StringComparison.InvariantCultureIgnoreCase)
                        || c.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert, StringComparison.InvariantCultureIgnoreCase));
                }
                return connectedVehicleActiveAlert;
            }
        }
        public CommandEx ToggleOffBrandVehiclesCommand =>
            this.toggleOffBrandVehiclesCommand ?? (this.toggleOffBrandVehiclesCommand = new CommandEx(() =>
                this.IsShowingOffBrandVehicles = !this.IsShowingOffBrandVehicles));

        public IGarageable SelectedGarageMember => this.garageService.SelectedGarageMember;

        /// <summary>
        /// The command argument is cast to IGarageable; this one selects without forcing
        /// navigation, while NavigateToVehicleCommand passes true to open the garage home page in
        /// picker mode.
        /// </summary>
        public CommandEx SelectGarageMemberCommand => new CommandEx(arg => this.SelectGarageMemberAsync((IGarageable)arg), null, "Select Garage Member");

        public CommandEx NavigateToVehicleCommand => new CommandEx(arg => this.SelectGarageMemberAsync((IGarageable)arg, true), null, "Select Garage Member");

        /// <summary>
        /// The refresh is dispatched to the main thread because it sets bound properties.
        /// </summary>
        public CommandEx RefreshCommand => this.refreshCommand ?? (this.refreshCommand = new CommandEx(() =>
            this.threadHelper.InvokeOnMainThreadAsync(this.RefreshAsync)));

        public GarageListPageModel(
            IUserDialogs dialogService,
            IGarageService garageService,
            INavigationService navigationService,
            ILocalyticsXamarinForms localyticsXamarinForms,
            IActiveAlertStateService activeAlertStateService,
            IAuthenticationService authenticationService,
            IThreadInvocationHelper threadHelper,
            IEventHub eventHub,
            IFeatureService featureService)
            : base(authenticationService, eventHub)
        {
            this.dialogService = dialogService;
            this.garageService = garageService;
            this.navigationService = navigationService;
            this.localyticsXamarinForms = localyticsXamarinForms;
            this.activeAlertStateService = activeAlertStateService;
            this.threadHelper = threadHelper;
            this.featureService = featureService;
        }

        /// <summary>
        /// Each navigation key is optional; a missing key leaves the current value of its flag
        /// untouched.
        /// </summary>
        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is INavigationParameters navParams)
            {
                if (navParams.TryGetValue("IsPresentedModally", out bool isPresentedModally))
                {
                    this.IsPagePresentedModally = isPresentedModally;
                }
                if (navParams.TryGetValue("ShowOffBrandVehicles", out bool showOffBrandVehicles))
                {
                    this.IsShowingOffBrandVehicles = showOffBrandVehicles;
                }
                if (navParams.TryGetValue("FromPageModelType", out Type fromPageModelType))
                {
                    // Picker mode is on only when the caller passed exactly the HomePageModel
                    // type; any other type turns it off.
                    this.IsHomePageSelectionMode = fromPageModelType == typeof(HomePageModel);
                }
            }

            return base.OnNavigatingTo(parameter);
        }

        public override Task OnLoading(object parameter = null)
        {
            // The work is queued on the main thread and not awaited, so the base OnLoading task
            // may complete before the bindings are raised and the handlers are attached.
            this.threadHelper.BeginInvoke(() =>
            {
                try
                {
                    this.UpdateVehicleCollectionProperties();
                    this.UpdateSelectedGarageMemberProperties();
                    // These three subscriptions are paired with the unsubscriptions in OnClosing.
                    this.garageService.OnGarageMembersChanged += this.OnGarageMembersChangedHandler;
                    this.garageService.OnSelectedGarageMemberChanged += this.OnSelectedGarageMemberChangedHandler;
                    this.activeAlertStateService.OnActiveAlertsUpdated += this.OnActiveAlertsUpdated;

                }
                finally
                {
                    if (IsFirstLoading)
                        IsFirstLoading = false;
                }
            });

            return base.OnLoading(parameter);
        }

        public override Task OnNavigatingBackTo(object parameter)
        {
            // Re-raises the computed properties so the view rereads the garage service state when
            // the user returns to this page.
            this.threadHelper.BeginInvoke(() =>
            {
                this.UpdateVehicleCollectionProperties();
                this.UpdateSelectedGarageMemberProperties();
            });

            return base.OnNavigatingBackTo(parameter);
        }

        public override Task OnClosing()
        {
            // Detaching the handlers stops the services from calling into this page model after it
            // closes.
            this.garageService.OnGarageMembersChanged -= this.OnGarageMembersChangedHandler;
            this.garageService.OnSelectedGarageMemberChanged -= this.OnSelectedGarageMemberChangedHandler;
            this.activeAlertStateService.OnActiveAlertsUpdated -= this.OnActiveAlertsUpdated;

            return base.OnClosing();
        }

        /// <summary>
        /// The synchronize and refresh calls run in sequence; if either throws, the error is logged
        /// and SkuVehicles is not raised, and the finally block clears the refresh flag in every
        /// case.
        /// </summary>
        async Task RefreshAsync()
        {
            try
            {
                this.IsRefreshing = true;

                // Refresh the garage.
                await this.garageService.SynchronizeVehicleItems(null, false);

                await this.garageService.RefreshGarageMembers();

                // Update vehicle bindings.
                this.RaisePropertyChanged("SkuVehicles");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "GarageListPageModel - UpdateProperties");
            }
            finally
            {
                this.IsRefreshing = false;
            }
        }

        async Task SelectGarageMemberAsync(IGarageable garageMember, bool forceNavigateToVehicle = false)
        {
            var isLocked = false;

            try
            {
                isLocked = await this.safeMutex.WaitAsync();
                this.localyticsXamarinForms.TagEvent(AnalyticsEventTags.GaragePage.VehicleSelected);

                // A member that belongs to another branded app cannot be shown here, so the user
                // is offered to open that app instead.
                if (garageMember.VehicleIsAssociatedWithAppSku)
                {
                    // Update service selection to enable breadcrumbs in the garage.
                    this.garageService.SetSelectedGarageMember(garageMember).Forget();

                    // In picker mode a plain selection just returns to the home page, while the
                    // forced path opens the garage home page for that member.
                    if (this.IsHomePageSelectionMode)
                    {
                        if (forceNavigateToVehicle == false)
                        {
                            // Return to home page.
                            await this.navigationService.GoBack();
                        }
                        else
                        {
                            await this.NavigateToGarageHomePageAsync();
                        }
                    }
                    else
                    {
                        // Return to the garage home page.
                        var navigationParameters = new NavigationParameters();
                        navigationParameters.Add("IsPresentedModally", true);
                        navigationParameters.Add("SelectedGarageMemberId", this.SelectedGarageMember?.Guid);

                        await this.navigationService.GoBack(navigationParameters);
                    }
                }
                else
                {
                    // Different branded app needs to launched.
                    await this.NavigateToCorrectAppSkuBuild(garageMember);
                }
            }
            catch (SafeMutexDeadlockException deadlockException)
            {
                System.Console.WriteLine($"[SafeMutex] Deadlock encountered selecting garage member; exiting.  {deadlockException}");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "GarageListPageModel - Select Garage Member");
            }
            finally
            {
                if (isLocked)
                {
                    this.safeMutex.Release();
                }
            }
        }

        /// <summary>
        /// Tags the analytics event first, then sends unauthenticated users through the login
        /// command instead of the add-vehicle flow.
        /// </summary>
        async Task NavigateToAddVehiclePageAsync()
        {
            this.localyticsXamarinForms.TagEvent(AnalyticsEventTags.GaragePage.TapAddVehicle);

            if (this.AuthenticationService.IsUserAuthenticated)
            {
                var navParams = new NavigationParameters();
                // Here FromPageModelType is passed as the class name string, not as a Type.
                navParams.Add("FromPageModelType", nameof(GarageListPageModel));
                await this.navigationService.NavigateToModal<AddVehicleStartPageModel>(navParams);
            }
            else
            {
                await LoginCommand.ExecuteAsync();
            }
        }

        /// <summary>
        /// The loading dialog is hidden in the finally block, so it is dismissed even when popping
        /// or navigating throws; such an exception then propagates to SelectGarageMemberAsync,
        /// which logs it.
        /// </summary>
        async Task NavigateToGarageHomePageAsync()
        {
            INavigationResult navResult = null;

            try
            {
                this.dialogService.ShowLoading(StringResources.LoadingVehicleDetails);

                var navParams = new NavigationParameters();
                navParams.Add("IsPresentedModally", false);

                if (this.IsHomePageSelectionMode)
                {
                    navParams.Add("FromPageModelType", typeof(HomePageModel));
                }

              // The current modal is popped before GarageHomePageModel is pushed, and
              // IsPresentedModally is set to false for the pushed page.
              await this.navigationService.PopModal();
              navResult = await this.navigationService.NavigateTo<GarageHomePageModel>(navParams);
            }
            finally
            {
                this.dialogService.HideLoading();
            }

            // Both a null result and an unsuccessful one lead to the generic navigation error,
            // with the result's exception passed to DisplayAlert.
            if (navResult?.Success != true)
            {
                await this.DisplayAlert(
                    StringResources.GenericErrorTitle,
                    StringResources.GenericNavigationError,
                    "Ok",
                    null,
                    navResult.Exception);
            }
        }

        /// <summary>
        /// Builds a launch URL from the bundle scheme of the member's logical SKU by appending
        /// "://" to it, and asks the user to confirm using that SKU's app name. Declining does
        /// nothing. If the URL cannot be opened, the platform store page for that SKU is opened
        /// instead.
        /// </summary>
        async Task NavigateToCorrectAppSkuBuild(IGarageable vehicle)
        {
            var vehicleBundleScheme = AppConfig.GetBundleUrlScheme(vehicle.GetLogicalAppSku());

            var vehicleAppUrl = $"{vehicleBundleScheme}://";
            var vehicleAppName = vehicle.GetLogicalAppSku().GetAppName();

            var alertTitle = string.Format(StringResources.ExternalRideCommandAppAlertTitle, vehicleAppName);
            var alertMessage = string.Format(StringResources.ExternalRideCommandAppAlertMessage, vehicleAppName);

            // The confirm dialog sits outside the try block, so its failures propagate to the
            // caller rather than being logged here as warnings.
            var result = await this.dialogService.ConfirmAsync(alertMessage, alertTitle, StringResources.Open);

            try
            {
                if (result)
                {
                    // Have to launch the app using URL binding that is configured for the build of the vehicle being
                    // switched to.  Launch that app.
                    if (!await Launcher.TryOpenAsync(vehicleAppUrl))
                    {
                        // Couldn't open the app to display the vehicle.  Go to the store.
                        await Launcher.TryOpenAsync(AppConfig.GetPlatformBrandStoreUrl(vehicle.GetLogicalAppSku()));
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, $"Could not launch app with SKU {vehicle.VehicleIsAssociatedWithAppSku}.");
            }
        }

        /// <summary>
        /// Both garage handlers ignore their event payloads and only re-raise the matching
        /// properties on the main thread, because the services may raise events from other threads.
        /// </summary>
        void OnGarageMembersChangedHandler(object sender, IEnumerable<IGarageable> e)
        {
            this.threadHelper.BeginInvoke(this.UpdateVehicleCollectionProperties);
        }

        void OnSelectedGarageMemberChangedHandler(object sender, IGarageable e)
        {
            this.threadHelper.BeginInvoke(this.UpdateSelectedGarageMemberProperties);
        }

        /// <summary>
        /// These names must match the property names exactly, since they are passed as plain
        /// strings rather than with nameof.
        /// </summary>
        void UpdateVehicleCollectionProperties()
        {
            this.RaisePropertyChanged("SkuVehicles");
            this.RaisePropertyChanged("HasSkuVehicles");
            this.RaisePropertyChanged("OffBrandVehicles");
            this.RaisePropertyChanged("OffBrandVehiclesCount");
            this.RaisePropertyChanged("OffBrandVehicleText");
        }

        void UpdateSelectedGarageMemberProperties()
        {
            // Update bindings.
            this.RaisePropertyChanged("SelectedGarageMember");
        }

        /// <summary>
        /// A change in alerts can reorder SkuVehicles, so both the alert list and the vehicle list
        /// are raised.
        /// </summary>
        void OnActiveAlertsUpdated(object sender, IEnumerable<ConnectedVehicleActiveAlert> connectedVehicleActiveAlerts)
        {
            this.threadHelper.BeginInvoke(() =>
            {
                this.RaisePropertyChanged(nameof(ConnectedVehicleActiveAlerts));
                this.RaisePropertyChanged(nameof(SkuVehicles));
            });
        }
    }
}
