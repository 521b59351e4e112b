/*
 * Base page model for a list page that shows one model type, builds its rows page by page and lets
 * the user tap, select, delete and push items to a connected vehicle. OnNavigatedTo subscribes to
 * event-hub messages and service events, then calls LoadItems. LoadItems fetches all items through
 * the subclass's GetItemsFromSource, sorts them and shows only the first page. LoadMoreItems
 * appends later pages from the same cached list. Selection state lives in the shared multi-select
 * service and is copied onto each row by Guid, and OnNavigatingFrom undoes every subscription made
 * on arrival.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Services.V2;
using IPlannedRideService = DalleVik.Portable.Services.V2.IPlannedRideService;
using DalleVik.Portable.Synchronizer2;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Subclasses supply the data source, the placeholder texts and icon, the refresh, tap and
    /// delete behaviour, and an analytics tag. T must be both a ModelBase and ISynchronizable so
    /// rows can wrap it and the synchronizer can report its last sync time.
    /// </summary>
    public abstract class ItemListPageModelBase<T> : LoginPageModel, IEnableLogger where T : ModelBase, ISynchronizable
    {
        protected readonly IPlannedRideService plannedRideService;
        protected readonly IRideService rideService;
        protected readonly IWaypointService waypointService;
        protected readonly ISynchronizer synchronizer;
        protected readonly IVehicleDisplayService vehicleDisplayService;
        protected readonly IMultiSelectService multiSelectService;
        protected readonly INavigationService navigationService;
        protected readonly IUserDialogs dialogService;
        protected readonly IMainMapController mapController;
        protected readonly IConfigurationService configService;
        protected readonly IThreadInvocationHelper threadHelper;
        protected readonly INetworkConnectivityService networkConnectivityService;
        /// <summary>
        /// Page size for lazy loading: LoadItems shows this many rows, and each LoadMoreItems call
        /// appends at most this many more.
        /// </summary>
        private const int LazyLoadNumberOfItems = 10;
        private CommandEx floatingActionButtonTappedCommand;
        private object networkChangedMessageToken;
        private object individualSyncStatusMessageToken;
        private object useMetricChangedMessageToken;
        private object showUpdatedCollectionOnMapMessageToken;
        /// <summary>
        /// Number of pages appended since the last LoadItems; page 0 is the one LoadItems shows,
        /// and GetItems increments this before computing its start index.
        /// </summary>
        private int lazyLoadIndex;
        /// <summary>
        /// Full sorted result of the last GetItemsFromSource call; ListItems holds only the rows
        /// built from its first pages.
        /// </summary>
        private List<T> modelList;
        /// <summary>
        /// Kept in a field so that SubscribeToMessages and UnsubscribeFromMessages add and remove
        /// the same delegate instance.
        /// </summary>
        private PropertyChangedEventHandler authEventHandler;

        public ItemListPageModelBase(IAuthenticationService authenticationStateMachine,
            IConfigurationService configService, IFeatureService featureService,
            IPlannedRideService plannedRideService, IRideService rideService, IWaypointService waypointService,
            ISynchronizer synchronizer2,
            IVehicleDisplayService vehicleDisplayService, IUserDialogs dialogService, IThreadInvocationHelper threadHelper,
            INetworkConnectivityService networkConnectivityService,
            IEventHub eventHub, IMultiSelectService multiSelectService, INavigationService navigationService, IMainMapController mapController)
            : base(authenticationStateMachine, eventHub)
        {
            this.plannedRideService = plannedRideService;
            this.rideService = rideService;
            this.waypointService = waypointService;
            synchronizer = synchronizer2;
            this.multiSelectService = multiSelectService;
            this.vehicleDisplayService = vehicleDisplayService;
            this.dialogService = dialogService;
            this.configService = configService;
            this.threadHelper = threadHelper;
            this.navigationService = navigationService;
            this.networkConnectivityService = networkConnectivityService;
            this.mapController = mapController;

            FeatureService = featureService;

            // Reacts only to changes of IsUserAuthenticated; other property changes on the
            // authentication service are ignored. The reload task is not awaited.
            authEventHandler = (sender, args) =>
            {
                if (args.PropertyName == nameof(IAuthenticationService.IsUserAuthenticated))
                    HandleAuthenticationChanged().Forget();
            };

            // Initial snapshot only; later changes arrive through OnCanSyncToVehicleChanged while
            // the page is subscribed.
            CanSyncToVehicle = vehicleDisplayService.CanSyncToVehicle;
        }

        /// <summary>
        /// The multi-select service can hold models of other types, so only those of type T are
        /// counted; a null selection yields 0.
        /// </summary>
        public int SelectedModelCount => multiSelectService.SelectedItems?.Where(arg => arg is T)?.Count() ?? 0;

        private int listCount;
        /// <summary>
        /// Total number of models loaded from the source, not the number of rows currently built,
        /// which grows only a page at a time.
        /// </summary>
        public int ListCount
        {
            get => listCount;
            protected set
            {
                if (listCount == value)
                    return;

                listCount = value;
                RaisePropertyChanged();
            }
        }

        private bool hasConnectivity = true;
        public bool HasConnectivity
        {
            get => hasConnectivity;
            set
            {
                if (hasConnectivity == value)
                    return;

                hasConnectivity = value;
                RaisePropertyChanged();
            }
        }

        private bool isPageVisible;
        public bool IsPageVisible
        {
            get => isPageVisible;
            set
            {
                if (isPageVisible == value)
                    return;

                isPageVisible = value;
                RaisePropertyChanged();
            }
        }

        private DateTime? lastSynchronized;
        public DateTime? LastSynchronized
        {
            get => lastSynchronized;
            set
            {
                if (LastSynchronized == value)
                    return;

                lastSynchronized = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollectionEx<SelectableListItem<ModelBase>> listItems = new();
        public ObservableCollectionEx<SelectableListItem<ModelBase>> ListItems
        {
            get => listItems;
            set
            {
                // Reference comparison, so assigning a new collection always notifies, even one
                // with the same contents.
                if (Equals(ListItems, value))
                    return;

                listItems = value;
                // IsEmptyList depends on the collection instance, so it is raised whenever the
                // collection is replaced. Items added later through AddRange do not raise it here.
                RaisePropertyChanged(nameof(IsEmptyList));
                RaisePropertyChanged();
            }
        }

        public bool IsEmptyList => ListItems?.Count == 0;

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            protected set
            {
                if (isRefreshing == value)
                    return;

                isRefreshing = value;
                RaisePropertyChanged();
            }
        }

        public bool AreAllListsInSelectionMode => multiSelectService.IsMultiSelectMode;

        private bool showMultiSelectOptionsBar;
        public bool ShowMultiSelectOptionsBar
        {
            get => showMultiSelectOptionsBar;
            private set
            {
                if (showMultiSelectOptionsBar == value)
                    return;

                showMultiSelectOptionsBar = value;
                // The floating action button is hidden while the options bar is visible, so its
                // visibility binding is refreshed too.
                RaisePropertyChanged(nameof(IsFloatingActionButtonVisible));
                RaisePropertyChanged();
            }
        }

        private bool isLowConnectivity;
        public bool IsLowConnectivity
        {
            get => isLowConnectivity;
            set
            {
                if (isLowConnectivity == value)
                    return;

                isLowConnectivity = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Visible only when the subclass allows it and the multi-select options bar is not shown.
        /// </summary>
        public bool IsFloatingActionButtonVisible => GetFloatingActionButtonVisibility() &&
                                                     ShowMultiSelectOptionsBar == false;

        public string FloatingActionButtonText => GetFloatingActionButtonText();

        public string FloatingActionButtonIcon => GetFloatingActionButtonIcon();

        public string EmptyListPlaceholderText => GetPlaceholderText();
        public string EmptyListAdditionalDetailPlaceholderText => GetAdditionalDetailPlaceholderText();
        public string EmptyListPlaceholderIcon => GetPlaceholderIcon();

        protected abstract Task<IEnumerable<T>> GetItemsFromSource();

        protected abstract string GetPlaceholderText();

        protected virtual string GetAdditionalDetailPlaceholderText()
        {
            return string.Empty;
        }

        protected abstract string GetPlaceholderIcon();
        protected abstract Task HandleRefresh();
        protected abstract void HandleItemTapped(ModelBase item);
        protected abstract string GetAnalyticsTag();
        /// <summary>
        /// Entering multi-select mode shows the checkbox column on every row; leaving it hides the
        /// column and also clears each row's IsSelected, so no checkbox stays ticked. ListItems is
        /// raised afterwards so bindings re-read the rows.
        /// </summary>
        protected virtual void MultiSelectService_MultiSelectModeChanged(object sender, bool isInMultiSelect)
        {
            if (isInMultiSelect)
            {
                foreach (var item in ListItems)
                {
                    item.ShowCheckboxColumn = true;
                }
            }
            else
            {
                foreach (var item in ListItems)
                {
                    item.ShowCheckboxColumn = false;
                    item.IsSelected = false;
                }
            }

            RaisePropertyChanged(nameof(ListItems));
            RaisePropertyChanged(nameof(AreAllListsInSelectionMode));
        }

        /// <summary>
        /// Each access to these command properties builds a new CommandEx; only
        /// FloatingActionButtonTappedCommand is cached. This one only leaves multi-select mode.
        /// </summary>
        public CommandEx SendItemsToVehicleCommand =>
            new CommandEx(item => { CloseMultiSelectViewCommand?.Execute(null); });

        public CommandEx ShowItemsOnMapCommand =>
            new CommandEx(item => { CloseMultiSelectViewCommand?.Execute(null); });

        public CommandEx CloseMultiSelectViewCommand => new CommandEx(item =>
        {
            multiSelectService.SetMultiSelectMode(false, showOptionsBar: true);
        });

        public CommandEx OpenMultiSelectViewCommand => new CommandEx(item =>
        {
            multiSelectService.SetMultiSelectMode(true, showOptionsBar: true);
        });

        /// <summary>
        /// IsRefreshing is cleared in finally even when HandleRefresh throws; the exception is not
        /// passed on, and the pull-to-refresh analytics event is tagged either way.
        /// </summary>
        public CommandEx RefreshCommand => new CommandEx(async () =>
        {
            try
            {
                IsRefreshing = true;
                await HandleRefresh();
            }
            catch
            {
            }
            finally
            {
                IsRefreshing = false;
            }

            var attributes = new Dictionary<string, string>() { { "List", GetAnalyticsTag() } };
            App.Localytics.TagEvent(AnalyticsEventTags.RidesListPage.PullToRefresh, attributes);
        });

        /// <summary>
        /// Created once and cached in the field, so bindings keep the same instance.
        /// </summary>
        public CommandEx FloatingActionButtonTappedCommand => floatingActionButtonTappedCommand ??=
            new CommandEx(HandleFloatingActionButtonTapped);

        public CommandEx ItemTappedCommand => new CommandEx(item =>
        {
            // Anything other than a row wrapper is ignored without tagging analytics.
            if (!(item is SelectableListItem<ModelBase> selectedItem))
                return;

            try
            {
                App.Localytics.TagEvent(AnalyticsEventTags.RidesListPage.TapListItem,
                    new Dictionary<string, string> { { "type chosen", selectedItem.TModelBase.GetType().ToString() } });
                // The subclass handles the item first, then the app navigates to the map; an
                // exception from either step is swallowed and the list tag is still sent.
                HandleItemTapped(selectedItem.TModelBase);
                PageNavigationHelper.NavigateToMap(eventHub);
            }
            catch
            {
            }

            App.Localytics.TagEvent(AnalyticsEventTags.RidesListPage.TapListItem,
                new Dictionary<string, string> { { "List", GetAnalyticsTag() } });
        });

        public CommandEx LongPressCommand => new CommandEx(item =>
        {
            // A long press only starts multi-select when it is not already active; the pressed row
            // becomes the first selected item in both the row and the shared service.
            if (item is SelectableListItem<ModelBase> selectedItem && AreAllListsInSelectionMode == false)
            {
                // Marks that the navigation service has an action to dismiss, presumably so back
                // navigation can leave multi-select mode first.
                navigationService.HasActionsToDismiss = true;

                multiSelectService.SetMultiSelectMode(true, showOptionsBar: true);
                selectedItem.IsSelected = true;
                multiSelectService.SelectItem(selectedItem.TModelBase);
            }
        });

        public CommandEx ItemSelectedCommand => new CommandEx(item =>
        {
            if (item is SelectableListItem<ModelBase> selectableListItem)
            {
                // In multi-select mode a tap toggles selection; otherwise it behaves as a normal
                // tap through ItemTappedCommand.
                if (AreAllListsInSelectionMode)
                {
                    // Membership is decided by Guid in the shared service, not by the row's
                    // IsSelected flag, so the row and the service are brought back in line on
                    // every toggle.
                    if (multiSelectService.SelectedItems.Any(selectedItem =>
                        selectedItem.Guid == selectableListItem.TModelBase.Guid))
                    {
                        selectableListItem.IsSelected = false;
                        multiSelectService.DeselectItem(selectableListItem.TModelBase.Guid);
                    }
                    else
                    {
                        selectableListItem.IsSelected = true;
                        multiSelectService.SelectItem(selectableListItem.TModelBase);
                    }
                }
                else
                {
                    ItemTappedCommand.Execute(item);
                }
            }
        });

        private IFeatureService featureService;
        public IFeatureService FeatureService
        {
            get => featureService;
            set
            {
                if (Equals(featureService, value))
                    return;

                featureService = value;
                RaisePropertyChanged();
            }
        }

        private bool canSyncToVehicle;
        public bool CanSyncToVehicle
        {
            get => canSyncToVehicle;
            set
            {
                if (canSyncToVehicle == value)
                    return;

                canSyncToVehicle = value;
                RaisePropertyChanged();
            }
        }

        private void HandleUseMetricChanged(bool useMetric)
        {
            // Only rows that implement IUseMetricChangedListener are told; the array snapshot
            // keeps the loop independent of later changes to ListItems.
            var observable = ListItems?.OfType<IUseMetricChangedListener>().ToArray();
            if (observable == null)
                return;
            foreach (var useMetricListener in observable)
                useMetricListener.UseMetricChanged(useMetric);
        }

        private void VehicleDisplayService_OnCanSyncToVehicleChanged(object sender, bool e)
        {
            CanSyncToVehicle = vehicleDisplayService.CanSyncToVehicle;
        }

        /// <summary>
        /// Pushes one item to the connected vehicle display. When no vehicle is connected, a
        /// not-connected dialog for the current SKU is shown instead.
        /// </summary>
        public CommandEx SyncToVehicleCommand => new CommandEx(async li =>
        {
            var item = (li as SelectableListItem<ModelBase>)?.TModelBase;
            if (item == null)
            {
                this.Log().Warn($"Cannot execute {nameof(SyncToVehicleCommand)}. Invalid type.");
                return;
            }

            if (vehicleDisplayService.IsConnected)
            {
                var config = configService.CurrentConfiguration;
                // The routing disclaimer applies only to the IND and SLG SKUs and is shown once;
                // the flag is saved through ApplyChanges so later pushes skip it.
                if ((AppConfig.AppSku == AppSku.IND || AppConfig.AppSku == AppSku.SLG) && !config.HasBeenShownRoutingDisclaimer)
                {
                    await dialogService.ConfirmAsync(
                        AppConfig.AppSku == AppSku.IND
                            ? StringResources.RoutingWarningBodyIND
                            : StringResources.RoutingWarningBodySLG, StringResources.RoutingWarningTitle,
                        StringResources.OkButtonText);
                    configService.ApplyChanges(c => { c.HasBeenShownRoutingDisclaimer = true; });
                }

                var rideOrWaypoint = item;
                // ConfigureAwait(false) lets the rest of this command continue off the UI thread,
                // which is why the popup navigation below is dispatched through BeginInvoke.
                var hasDuplicateName =
                    await vehicleDisplayService.DetermineIfDuplicateName(rideOrWaypoint).ConfigureAwait(false);
                // A name already used on the vehicle stops the push and opens the conflict popup
                // with the item instead.
                if (hasDuplicateName)
                {
                    threadHelper.BeginInvoke(() =>
                    {
                        NavigateToPopup<VehicleDisplayNameConflictPopupModel>(rideOrWaypoint);
                    });
                    return;
                }

                var success = false;
                // The match is on the exact runtime type, so an item of any other type, including
                // a subclass of these three, leaves success false and leads to the failure dialog.
                if (item.GetType() == typeof(PlannedRide))
                {
                    success = await vehicleDisplayService.PushItemToVehicle((PlannedRide)item);
                }
                if (item.GetType() == typeof(Waypoint))
                {
                    success = await vehicleDisplayService.PushItemToVehicle((Waypoint)item);
                }
                if (item.GetType() == typeof(RideRecording))
                {
                    success = await vehicleDisplayService.PushItemToVehicle((RideRecording)item);
                }

                if (!success)
                {
                    // The failure message depends on the SKU; for any SKU not listed here no
                    // dialog is shown.
                    switch (AppConfig.AppSku)
                    {
                        case AppSku.IND:
                            await dialogService.ConfirmAsync(StringResources.RidesPageSyncFailedBikeConnected,
                                StringResources.RidesPageSyncFailed, StringResources.OkButtonText);
                            break;
                        case AppSku.SLG:
                            await dialogService.ConfirmAsync(
                                StringResources.RidesPageSyncFailedSlingshotConnected,
                                StringResources.RidesPageSyncFailed, StringResources.OkButtonText);
                            break;
                        case AppSku.ORV:
                            await dialogService.ConfirmAsync(StringResources.RidesPageSyncFailedOrvConnected,
                                StringResources.RidesPageSyncFailed, StringResources.OkButtonText);
                            break;
                    }
                }
            }
            else
            {
                switch (AppConfig.AppSku)
                {
                    case AppSku.ORV:
                        await dialogService.ConfirmAsync(StringResources.RidesPageSyncFailedVehicleNotConnected,
                            StringResources.RidesPageUnableToSync, StringResources.OkButtonText);
                        break;
                    case AppSku.IND:
                        await dialogService.ConfirmAsync(
                            StringResources.RidesPageSyncFailedBikeNotConnected,
                            StringResources.RidesPageUnableToSync, StringResources.OkButtonText);
                        break;
                    case AppSku.SLG:
                        await dialogService.ConfirmAsync(
                            StringResources.RidesPageSyncFailedSlingshotNotConnected,
                            StringResources.RidesPageUnableToSync, StringResources.OkButtonText);
                        break;
                }
            }
        });

        /// <summary>
        /// Offers a login to a guest user with the given message; the login command runs only when
        /// the user picks the login button. The result is the authentication state read after that
        /// choice, so a guest who continues gets false.
        /// </summary>
        protected async Task<bool> EnsureLoggedIn(string message)
        {
            if (!AuthenticationService.IsUserAuthenticated)
            {
                if (await dialogService.ConfirmAsync(message, StringResources.GuestLoginTitleText,
                        StringResources.GuestLoginButtonText, StringResources.GuestLoginContinueAsGuest))
                {
                    LoginCommand.Execute(null);
                }
            }

            return AuthenticationService.IsUserAuthenticated;
        }

        /// <summary>
        /// The list is emptied first so rows loaded for the previous session are not shown; it is
        /// reloaded only when a user is now authenticated.
        /// </summary>
        private async Task HandleAuthenticationChanged()
        {
            ListItems = new ObservableCollectionEx<SelectableListItem<ModelBase>>();

            if (AuthenticationService.IsUserAuthenticated)
                await SyncList();
        }

        /// <summary>
        /// Reloads the list and then refreshes the last-synchronized time for T; the order means
        /// LastSynchronized is updated after the rows.
        /// </summary>
        private async Task SyncList()
        {
            await LoadItems();

            await UpdateSynchronizerTime();
        }

        /// <summary>
        /// Rebuilds the list from scratch: it resets paging, reloads and sorts all models, and
        /// replaces ListItems with the first page only. UI-bound properties are set on the main
        /// thread, while fetching and sorting stay on the calling thread.
        /// </summary>
        protected async Task LoadItems()
        {
            try
            {
                await threadHelper.InvokeOnMainThreadAsync(() => IsRefreshing = true);
                lazyLoadIndex = 0;
                var items = await GetItemsFromSource();
                // When the source already returns a List<T>, that same list is kept and sorted in
                // place; any other sequence is copied into a new list.
                modelList = items as List<T> ?? items?.ToList();
                modelList.Sort(LoadItemsComparer);

                var newListCount = modelList?.Count ?? 0;
                // Each row's checkbox state is taken from the shared selection by Guid, so items
                // selected on another list or before a reload stay ticked.
                var newListItems =
                    new ObservableCollectionEx<SelectableListItem<ModelBase>>(modelList.Take(LazyLoadNumberOfItems)
                        .Select(modelBase => new SelectableListItem<ModelBase>
                        {
                            IsSelected = multiSelectService.SelectedItems.Any(item =>
                                item.Guid == modelBase.Guid),
                            ShowCheckboxColumn = AreAllListsInSelectionMode,
                            TModelBase = modelBase
                        }));
                await threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    ListCount = newListCount;
                    ListItems = newListItems;
                });
            }
            catch (Exception exception)
            {
                // Rethrows through ExceptionDispatchInfo so the original stack trace is kept while
                // the finally block still clears IsRefreshing.
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
            finally
            {
                await threadHelper.InvokeOnMainThreadAsync(() => IsRefreshing = false);
            }
        }

        /// <summary>
        /// Newest first: y is compared with x, so for x created later than y the result is negative
        /// and x sorts ahead. A missing creation date counts as DateTime.MinValue, so such items
        /// sort after all dated ones.
        /// </summary>
        protected virtual int LoadItemsComparer(T x, T y)
        {
            return (y.CreationDate ?? DateTime.MinValue).CompareTo(x.CreationDate ?? DateTime.MinValue);
        }

        protected virtual string GetFloatingActionButtonText()
        {
            return string.Empty;
        }

        protected virtual string GetFloatingActionButtonIcon()
        {
            return string.Empty;
        }

        protected virtual bool GetFloatingActionButtonVisibility()
        {
            return true;
        }

        protected virtual Task HandleFloatingActionButtonTapped()
        {
            return Task.CompletedTask;
        }

        public CommandEx LoadMoreItems => new CommandEx(GetItems);

        /// <summary>
        /// Appends the next page from modelList. With 25 models, the first call gives startIndex 10
        /// and takes 10 items, the second gives 20 and takes Math.Min(10, 5) = 5, and the third
        /// gives 30, which is at least 25, so nothing is added, though lazyLoadIndex still
        /// advances.
        /// </summary>
        private async Task GetItems()
        {
            // Nothing has been loaded yet, so there is nothing to page through.
            if (modelList == null)
                return;

            var startIndex = ++lazyLoadIndex * LazyLoadNumberOfItems;
            if (startIndex >= modelList.Count)
                return;

            var newSelectableItems = await threadHelper.InvokeOnBackgroundThread(() =>
            {
                var itemsSubList = modelList.GetRange(startIndex, Math.Min(LazyLoadNumberOfItems, modelList.Count - startIndex));
                var newItems = new List<SelectableListItem<ModelBase>>();
                // When the shared selection is null no rows are built, so that page adds nothing
                // even though the index has moved on.
                if (multiSelectService.SelectedItems != null)
                    newItems.AddRange(itemsSubList.Select(modelBase => new SelectableListItem<ModelBase>
                    {
                        IsSelected = multiSelectService.SelectedItems.Any(item => item.Guid == modelBase.Guid),
                        TModelBase = modelBase,
                        ShowCheckboxColumn = AreAllListsInSelectionMode
                    }));
                var result = new ObservableCollectionEx<SelectableListItem<ModelBase>>();

                foreach (var newItem in newItems)
                {
                    result.Add(newItem);
                }

                return result;
            });

            // Rows are built on a background thread, but the bound collection is changed only on
            // the main thread.
            await threadHelper.InvokeOnMainThreadAsync(() => { ListItems.AddRange(newSelectableItems); });
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Subscriptions come first, so sync and selection events raised while the first load
            // is awaited are already received.
            SubscribeToMessages();

            await LoadItems();

            await base.OnNavigatedTo(navEventArgs);

            // Connectivity is read once on arrival; NetworkChangedMessage keeps it current
            // afterwards.
            HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
        }

        /// <summary>
        /// Leaving the page removes every subscription made in OnNavigatedTo, so a hidden page
        /// stops reacting to sync, selection and vehicle events.
        /// </summary>
        protected override Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            UnsubscribeFromMessages();

            return base.OnNavigatingFrom(navMode);
        }

        private void SubscribeToMessages()
        {
            // The ??= guards mean a token is created only when none is held, so hub subscriptions
            // are not doubled. The plain C# event handlers at the end have no such guard and rely
            // on UnsubscribeFromMessages running between calls.
            individualSyncStatusMessageToken ??=
                eventHub.SubscribeOnUiThread<IndividualSyncStatusMessage>(async msg =>
                {
                    // A sync that has only started changes nothing; on later statuses the list is
                    // reloaded only when the synced model type is T, but the last-synchronized
                    // time is always refreshed.
                    if (msg.MessageType == SyncStatusMessageType.Started)
                        return;

                    if(msg.Model == typeof(T))
                        await LoadItems();
                    await UpdateSynchronizerTime();
                });

            useMetricChangedMessageToken ??=
                eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(msg => HandleUseMetricChanged(msg.UseMetric));

            showUpdatedCollectionOnMapMessageToken ??=
                eventHub.SubscribeOnUiThread<ShowUpdatedCollectionOnMapMessage>((msg) =>
                    ShowUpdatedCollectionOnMap(msg.Collection));

            // Unlike the other hub subscriptions this one is not requested on the UI thread.
            networkChangedMessageToken ??= eventHub.Subscribe<NetworkChangedMessage>(m =>
            {
                HasConnectivity = m.NewAccess.CanMakeNetworkCall();
            });

            AuthenticationService.PropertyChanged += authEventHandler;
            multiSelectService.MultiSelectModeChanged += MultiSelectService_MultiSelectModeChanged;
            multiSelectService.MultiSelectOptionsBarVisibilityChanged +=
                MultiSelectService_MultiSelectOptionsBarVisibilityChanged;
            multiSelectService.SelectedItemsChanged += MultiSelectService_SelectedItemsChanged;
            multiSelectService.DeleteSelectedItems += MultiSelectService_DeleteSelectedItems;
            vehicleDisplayService.OnCanSyncToVehicleChanged += VehicleDisplayService_OnCanSyncToVehicleChanged;
        }

        private void MultiSelectService_MultiSelectOptionsBarVisibilityChanged(object sender, bool isOptionsBarVisible)
        {
            ShowMultiSelectOptionsBar = isOptionsBarVisible;
        }

        private void MultiSelectService_SelectedItemsChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(SelectedModelCount));
        }

        /// <summary>
        /// async void because it is an event handler; the delete and reload run after the event
        /// returns.
        /// </summary>
        private async void MultiSelectService_DeleteSelectedItems(object sender, IEnumerable<ModelBase> e)
        {
            await MultiItemDelete(e);
        }

        /// <summary>
        /// Deletes one at a time, in order, and skips models that are not of type T.
        /// </summary>
        protected virtual async Task DeleteItems(IEnumerable<ModelBase> items)
        {
            foreach (var modelBase in items)
            {
                if (modelBase is T tItem)
                {
                    await DeleteItem(tItem);
                }
            }
        }

        protected abstract Task DeleteItem(T item);

        /// <summary>
        /// Each token is cleared after unsubscribing so the next SubscribeToMessages creates a
        /// fresh subscription.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            if (individualSyncStatusMessageToken != null)
            {
                eventHub.Unsubscribe<IndividualSyncStatusMessage>(individualSyncStatusMessageToken);
                individualSyncStatusMessageToken = null;
            }

            if (useMetricChangedMessageToken != null)
            {
                eventHub.Unsubscribe<UseMetricChangedMessage>(useMetricChangedMessageToken);
                useMetricChangedMessageToken = null;
            }

            if (showUpdatedCollectionOnMapMessageToken != null)
            {
                eventHub.Unsubscribe<ShowUpdatedCollectionOnMapMessage>(showUpdatedCollectionOnMapMessageToken);
                showUpdatedCollectionOnMapMessageToken = null;
            }

            if (networkChangedMessageToken != null)
            {
                eventHub.Unsubscribe<NetworkChangedMessage>(networkChangedMessageToken);
                networkChangedMessageToken = null;
            }

            AuthenticationService.PropertyChanged -= authEventHandler;
            multiSelectService.MultiSelectModeChanged -= MultiSelectService_MultiSelectModeChanged;
            multiSelectService.MultiSelectOptionsBarVisibilityChanged -=
                MultiSelectService_MultiSelectOptionsBarVisibilityChanged;
            multiSelectService.SelectedItemsChanged -= MultiSelectService_SelectedItemsChanged;
            multiSelectService.DeleteSelectedItems -= MultiSelectService_DeleteSelectedItems;
            vehicleDisplayService.OnCanSyncToVehicleChanged -= VehicleDisplayService_OnCanSyncToVehicleChanged;
        }

        /// <summary>
        /// Shows the collection on the map and then leaves multi-select mode.
        /// </summary>
        private void ShowUpdatedCollectionOnMap(Collection collection)
        {
            mapController.SelectOnMap(collection, false);
            multiSelectService.SetMultiSelectMode(false, showOptionsBar: true);
        }

        private async Task MultiItemDelete(IEnumerable<ModelBase> e)
        {
            if (e == null)
                return;

            // Only models of this list's type are deleted; the list is then reloaded and the sync
            // time refreshed through SyncList.
            var items = e.Where(model => model is T);
            if (items == null)
                return;

            await DeleteItems(items);
            await SyncList();
        }

        private async Task UpdateSynchronizerTime()
        {
            // Asks the synchronizer for the last sync time of this list's model type; a null
            // result is shown as no sync yet.
            LastSynchronized = await synchronizer.GetLastSynchronized<T>();
        }
    }
}
