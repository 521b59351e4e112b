/*
 * Sets the app up at startup. The constructor installs three implicit styles, subscribes to
 * analytics messages and maps the app's services, clients, repositories, notification handlers and
 * view models into the static TinyIoC container. It then resolves what startup needs and sets the
 * main page. Order inside the constructor matters: the resolves for the authentication state
 * machine, the metric-unit flag, the main page and the GEM link handler all rely on the
 * registrations made above them. Each analytics message becomes an Insights event and an entry in
 * a static rolling history of the 30 most recent events, which RecentAnalyticEvents exposes.
 */
using System.Collections.Generic;
using DalleVik.Portable.BluetoothFurious;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using Xamarin.Forms;
using DalleVik.Portable.Entities;
using DalleVik.Portable.Models;
using Xamarin;
using TinyIoC;

namespace DalleVik.Portable
{
    public partial class App : Application
    {
        /// <summary>
        /// 30 is only the initial capacity; PostAnalyticsEvent enforces the limit. The field is
        /// static, so the history is shared by every App instance.
        /// </summary>
        private static Queue<string> recentAnalyticEvents = new Queue<string>(30);

        /// <summary>
        /// Runs synchronously with no error handling. An exception from any Resolve below, or from
        /// the blocking configuration read, leaves the constructor before MainPage is assigned.
        /// </summary>
        public App()
        {
            // This replaces the whole resource dictionary. It runs before any page is resolved, so
            // the styles are registered first.
            this.SetStyles();

            // Only messages sent with the same empty-string key reach this handler.
            MessagingCenter.Subscribe<AnalyticsTrackedMessage>(this, string.Empty, this.PostAnalyticsEvent);

            // These TinyIoC registrations only record how to build each type. Apart from the popup
            // instance, which is read at once, nothing is built until something resolves it. Their
            // order among themselves is therefore free, as long as all of them precede the first
            // Resolve at the end of the constructor.
            TinyIoCContainer.Current.Register<Prism.Events.IEventAggregator, Prism.Events.EventAggregator>();
            // The Android device information service resolves IEventHub through AppIoC in its own
            // constructor, so this mapping is what its base class receives.
            TinyIoCContainer.Current.Register<IEventHub, EventHub>();
            TinyIoCContainer.Current.Register<IThreadInvocationHelper, ThreadInvocationHelper>();
            TinyIoCContainer.Current.Register<IXamarinEssentialsService, XamarinEssentialsService>();
            TinyIoCContainer.Current.Register<IConnectivity, EssentialsConnectivityWrapper>();
            TinyIoCContainer.Current.Register<ITimeService, TimeService>();
            // An open generic mapping: a request for IInMemoryDataCache<T> with any T is served by
            // InMemoryDataCache<T>. It is marked singleton, so the container reuses the instance
            // it builds instead of making a new one per resolve.
            TinyIoCContainer.Current.Register(typeof(IInMemoryDataCache<>), typeof(InMemoryDataCache<>)).AsSingleton();
            // The end of the constructor resolves the concrete UserRepository and
            // ConfigurationRepository types rather than these interfaces, so those lookups don't
            // go through these mappings.
            TinyIoCContainer.Current.Register<ISingletonRepository<User>, UserRepository>();
            TinyIoCContainer.Current.Register<ISingletonRepository<Configuration>, ConfigurationRepository>();
            TinyIoCContainer.Current.Register<ISingletonRepository<ConfigurableFeatureFlags>, ConfigurableFeatureFlagsRepository>();
            TinyIoCContainer.Current.Register<IConfigurationService, ConfigurationService>();
            TinyIoCContainer.Current.Register<IFeatureService, FeatureService>();
            TinyIoCContainer.Current.Register<IAuthStateService, PublicAuthStateService>();
            TinyIoCContainer.Current.Register<IServerLogServiceClient, ServerLogServiceClient>();
            TinyIoCContainer.Current.Register<IRiderProfileServiceClient, RiderProfileServiceClient>();
            TinyIoCContainer.Current.Register<Services.Customer.ICustomerProfileServiceClient, Services.Customer.CustomerProfileServiceClient>().AsSingleton();
            TinyIoCContainer.Current.Register<IFeedbackServiceClient, FeedbackServiceClient>();
            TinyIoCContainer.Current.Register<IFeedbackService, FeedbackService>();
            // DealerRepository is a singleton, so the IRepository<Dealer> forward further down
            // hands out this same instance.
            TinyIoCContainer.Current.Register<IDealerRepository, DealerRepository>().AsSingleton();
            TinyIoCContainer.Current.Register<IDealerService, DealerService>();
            TinyIoCContainer.Current.Register<IAppConfigServiceClient, AppConfigServiceClient>();
            TinyIoCContainer.Current.Register<IRemoteAppConfigService, RemoteAppConfigService>();
            TinyIoCContainer.Current.Register<ISingletonRepository<RemoteFeatureFlags>, RemoteFeatureFlagsRepository>();
            TinyIoCContainer.Current.Register<IRideTypeService, RideTypeService>();
            // Registered as a concrete singleton so it can be resolved by class. Its static
            // Initialize is called separately at the end of the constructor.
            TinyIoCContainer.Current.Register<AuthenticationStateMachine>().AsSingleton();
            TinyIoCContainer.Current.Register<IAuthenticationService, AuthenticationService>().AsSingleton();
            TinyIoCContainer.Current.Register<IHttpServiceClient, HttpServiceClient>();
            TinyIoCContainer.Current.Register<IOwnersServiceClient, OwnersServiceClient>();
            TinyIoCContainer.Current.Register<ICheckInContactServiceClient, CheckInContactServiceClient>();
            TinyIoCContainer.Current.Register<ICheckInContactService, CheckInContactService>();
            TinyIoCContainer.Current.Register<AppState.IAppCurrentProperties, AppState.AppCurrentProperties>();
            TinyIoCContainer.Current.Register<ILinkDataHandler, LinkDataHandler>();
            TinyIoCContainer.Current.Register<IVehicleServiceClient, VehicleServiceClient>();
            TinyIoCContainer.Current.Register<IMaintenanceRecordServiceClient, MaintenanceRecordServiceClient>();
            TinyIoCContainer.Current.Register<IWaypointServiceClient, WaypointServiceClient>();
            TinyIoCContainer.Current.Register<IRideServiceClient, RideServiceClient>();
            TinyIoCContainer.Current.Register<IPlaceServiceClient, PlaceServiceClient>();
            TinyIoCContainer.Current.Register<IPOIService, POIService>();
            TinyIoCContainer.Current.Register<ITrailSystemService, TrailSystemService>().AsSingleton();
            TinyIoCContainer.Current.Register<ISearchServiceClient, SearchServiceClient>();
            TinyIoCContainer.Current.Register<ISearchService, SearchService>();
            // Forwards IRepository<Dealer> to the IDealerRepository registration instead of
            // mapping a type. Both interfaces therefore resolve to the one singleton
            // DealerRepository. The lambda runs on every resolve, but it only looks the singleton
            // up.
            TinyIoCContainer.Current.Register<IRepository<Dealer>>((c, _) => c.Resolve<IDealerRepository>());
            TinyIoCContainer.Current.Register<Services.Map.ITrailVisibilityService, Services.Map.TrailVisibilityService>();
            TinyIoCContainer.Current.Register<IMapOperations, NullIMapOperations>().AsSingleton();
            // The lambda runs whenever IGeocodeService is resolved. Each time, it builds a new
            // MapboxGeocodeService with its own HttpClient and a configuration made from the ride
            // type that is current at that moment.
            TinyIoCContainer.Current.Register<IGeocodeService>((c, _) => new MapboxGeocodeService(new System.Net.Http.HttpClient(), new MapboxConfiguration(c.Resolve<IRideTypeService>().CurrentRideType, AppConfig.Environment)));
            TinyIoCContainer.Current.Register<IRepository<ActivityFeedItem>, ActivityFeedItemRepository>();
            TinyIoCContainer.Current.Register<ICommunityServiceClient, CommunityServiceClient>();
            TinyIoCContainer.Current.Register<ICommunityService, CommunityService>();
            TinyIoCContainer.Current.Register<ICollectionRepository, CollectionRepository>();
            TinyIoCContainer.Current.Register<Services.Collections.ICollectionServiceClient, Services.Collections.CollectionServiceClient>();
            TinyIoCContainer.Current.Register<Services.Collections.ICollectionService, Services.Collections.CollectionServiceBase>();
            TinyIoCContainer.Current.Register<IGeofenceService, GeofenceService>();
            TinyIoCContainer.Current.Register<Services.Favorites.IFavoritesServiceClient, Services.Favorites.FavoritesServiceClient>();
            TinyIoCContainer.Current.Register<Services.Favorites.IFavoritesService, Services.Favorites.FavoritesService>();
            TinyIoCContainer.Current.Register<IEventRepository, EventRepository>();
            TinyIoCContainer.Current.Register<Services.Events.IEventServiceClient, Services.Events.EventServiceClient>();
            TinyIoCContainer.Current.Register<Services.Events.IEventService, Services.Events.EventService>();
            TinyIoCContainer.Current.Register<Services.Share.IShareServiceClient, Services.Share.ShareServiceClient>();
            // The same ShareServiceClient type also backs IReshareServiceClient, through its own
            // registration rather than a forwarding lambda like the repository ones, so the
            // container treats the two interfaces as separate mappings.
            TinyIoCContainer.Current.Register<Services.Events.IReshareServiceClient, Services.Share.ShareServiceClient>();
            // IReshareService<T> is closed per entity: events and activity feed items each get
            // their own implementation.
            TinyIoCContainer.Current.Register<Services.Events.IReshareService<Event>, Services.Events.EventReshareService>();
            TinyIoCContainer.Current.Register<Services.Events.IReshareService<ActivityFeedItem>, Services.Share.ActivityFeedItemReshareService>();
            TinyIoCContainer.Current.Register<Services.Share.IExternalShareService, Services.Share.ExternalShareService>();
            TinyIoCContainer.Current.Register<Acr.XamForms.Mobile.IO.IFileSystem, Acr.XamForms.Mobile.IO.FileSystemImpl>();
            TinyIoCContainer.Current.Register<IImageServiceClient, ImageServiceClient>();
            TinyIoCContainer.Current.Register<IImageService, ImageService>();
            // Another open generic: IRepositoryFeed<T> resolves to RepositoryFeed<T> for whichever
            // T is requested, with no singleton marking.
            TinyIoCContainer.Current.Register(typeof(IRepositoryFeed<>), typeof(RepositoryFeed<>));
            TinyIoCContainer.Current.Register<IBuddyTrackRiderServiceClient, BuddyTrackRiderServiceClient>().AsSingleton();
            TinyIoCContainer.Current.Register<IBuddyTrackGroupServiceClient, BuddyTrackGroupServiceClient>().AsSingleton();
            TinyIoCContainer.Current.Register<BuddyTrackServiceBase>().AsSingleton();
            TinyIoCContainer.Current.Register<ISynchronizer, Synchronizer>();
            TinyIoCContainer.Current.Register<IRideRecordingRepository, RideRecordingRepository>().AsSingleton();
            // The ride recording repository is a singleton and IRepository<RideRecording> forwards
            // to it, so code asking for either interface gets the same repository object.
            TinyIoCContainer.Current.Register<IRepository<RideRecording>>((c, _) => c.Resolve<IRideRecordingRepository>());
            TinyIoCContainer.Current.Register<IRideRecordingProcessor, RideRecordingProcessor>();
            TinyIoCContainer.Current.Register<IGpsFilterProcessor, GpsFilterProcessor>();
            TinyIoCContainer.Current.Register<IRideService, RideService>().AsSingleton();
            TinyIoCContainer.Current.Register<IRepository<Waypoint>, WaypointRepository>();
            TinyIoCContainer.Current.Register<IWaypointService, WaypointService>();
            TinyIoCContainer.Current.Register<IRoutingServiceClient, RoutingServiceClient>();
            TinyIoCContainer.Current.Register<IPublicWaypointsServiceClient, PublicWaypointsServiceClient>();
            TinyIoCContainer.Current.Register<Storage.V2.IPlannedRideFileRepository, Storage.V2.PlannedRideFileRepository>();
            // Two planned-ride stacks sit side by side. The V2 repository is a singleton reached
            // through both its own interface and IRepository<Models.V2.PlannedRide>.
            // IRepository<PlannedRide> maps to the separate Storage.PlannedRideRepository.
            TinyIoCContainer.Current.Register<Storage.V2.IPlannedRideRepository, Storage.V2.PlannedRideRepository>().AsSingleton();
            TinyIoCContainer.Current.Register<IRepository<Models.V2.PlannedRide>>((c, _) => c.Resolve<Storage.V2.IPlannedRideRepository>());
            TinyIoCContainer.Current.Register<IRepository<PlannedRide>, Storage.PlannedRideRepository>();
            TinyIoCContainer.Current.Register<Services.V2.IPlannedRideServiceClient, Services.V2.PlannedRideServiceClient>();
            // The Services and Services.V2 IPlannedRideService interfaces are distinct requests,
            // each with its own implementation.
            TinyIoCContainer.Current.Register<Services.V2.IPlannedRideService, Services.V2.PlannedRideService>();
            TinyIoCContainer.Current.Register<Services.IPlannedRideService, Services.PlannedRideService>();
            TinyIoCContainer.Current.Register<IRidePlanningService, RidePlanningService>().AsSingleton();
            TinyIoCContainer.Current.Register<IWipeoutService, WipeoutService>();
            // Concrete types registered against themselves as singletons, so consumers that ask
            // for TroubleCodeService or LinkReflashManager by class share one instance.
            TinyIoCContainer.Current.Register<TroubleCodeService, TroubleCodeService>().AsSingleton();
            TinyIoCContainer.Current.Register<LinkReflashManager, LinkReflashManager>().AsSingleton();
            TinyIoCContainer.Current.Register<Services.GroupRide.IGroupRideServiceClient, Services.GroupRide.GroupRideServiceClient>();
            TinyIoCContainer.Current.Register<Services.GroupRide.IGroupRideDeviceProfileServiceClient, Services.GroupRide.GroupRideDeviceProfileServiceClient>();
            TinyIoCContainer.Current.Register<Services.GroupRide.IGroupRideStateService, Services.GroupRide.GroupRideStateService>().AsSingleton();
            TinyIoCContainer.Current.Register<Services.GroupRide.GroupRideUpdateRegulator>().AsSingleton();
            AppIoC.RegisterMultiInstance<Extensions.ISafeMutex, Extensions.SafeMutex>();
            TinyIoCContainer.Current.Register<AppState.IAppInForegroundGate, AppInForegroundGate>().AsSingleton();
            TinyIoCContainer.Current.Register<Bluetooth.IBluetoothDeviceSelector, Bluetooth.BluetoothDeviceSelector>().AsSingleton();
            TinyIoCContainer.Current.Register<Ivi.Dortabex.V2016.IDortabex2016IviHandler, FuriousDataHandler>().AsSingleton();
            TinyIoCContainer.Current.Register<Ivi.Dortabex.V2017.IDortabex2017IviHandler, Ivi.Dortabex.V2017.Dortabex2017IviHandler>().AsSingleton();
            TinyIoCContainer.Current.Register<Ivi.Dortabex.V2017.IGroupRideDisplayService, GroupRideDisplayService>().AsSingleton();
            TinyIoCContainer.Current.Register<IForegroundTrackerService, ForegroundTrackerService>().AsSingleton();
            TinyIoCContainer.Current.Register<IGroupListUpdater, GroupListUpdater>();
            TinyIoCContainer.Current.Register<ISelectableGroupRideDeviceListViewModel, PageModels.GroupRide.SelectableGroupRideDeviceListViewModel>();
            TinyIoCContainer.Current.Register<ISelectableGroupRideDeviceItemViewModel, PageModels.GroupRide.SelectableGroupRideDeviceItemViewModel>();
            TinyIoCContainer.Current.Register<IRepository<Models.GroupRide.GroupMessage>, GroupMessageRepository>();
            TinyIoCContainer.Current.Register<IRepository<Models.GroupRide.GroupMessageRoom>, GroupMessageRoomRepository>();
            TinyIoCContainer.Current.Register<IRepository<Models.GroupRide.RecentGroup>, RecentGroupRepository>();
            TinyIoCContainer.Current.Register<IGroupSummaryRepository, GroupSummaryRepository>();
            TinyIoCContainer.Current.Register<IGroupRideDeviceProfileRepository, GroupRideDeviceProfileRepository>();
            TinyIoCContainer.Current.Register<IGroupRideDeviceRepository, GroupRideDeviceRepository>();
            TinyIoCContainer.Current.Register<Services.GroupRide.IGroupRideDeviceService, Services.GroupRide.GroupRideDeviceService>();
            TinyIoCContainer.Current.Register<Services.GroupRide.IGroupRideDeviceServiceClient, Services.GroupRide.GroupRideDeviceServiceClient>();
            TinyIoCContainer.Current.Register<Services.GroupRide.IGroupSummaryService, Services.GroupRide.GroupSummaryService>();
            TinyIoCContainer.Current.Register<Services.GroupRide.IGroupSummaryServiceClient, Services.GroupRide.GroupSummaryServiceClient>();
            // The vehicle, maintenance reminder, equipment and geofence repositories go through
            // the AppIoC helper. The IEquipmentRepository lambda below depends on the equipment
            // call providing IRepository<Equipment>.
            AppIoC.RegisterSynchronizableRepository<Vehicle, VehicleRepository>();
            AppIoC.RegisterSynchronizableRepository<MaintenanceReminder, MaintenanceReminderRepository>();
            AppIoC.RegisterSynchronizableRepository<Equipment, EquipmentRepository>();
            AppIoC.RegisterSynchronizableRepository<Geofence, GeofenceRepository>();
            // Reaches the equipment repository through IRepository<Equipment> and casts it to
            // EquipmentRepository. The explicit cast throws InvalidCastException whenever that
            // resolve returns any other type, so the synchronizable registration above has to keep
            // EquipmentRepository as its implementation.
            TinyIoCContainer.Current.Register<IEquipmentRepository>((c, p) => (EquipmentRepository)c.Resolve<IRepository<Equipment>>());
            TinyIoCContainer.Current.Register<ILocalDataCache, LocalDataCache>();
            TinyIoCContainer.Current.Register<IWarrantyCache, WarrantyCache>();
            TinyIoCContainer.Current.Register<IMaintenanceVehicleCategoriesCache, MaintenanceVehicleCategoriesCache>();
            TinyIoCContainer.Current.Register<IMaintenanceServiceClient, MaintenanceServiceClient>();
            TinyIoCContainer.Current.Register<IMaintenanceService, Service.MaintenanceService>();
            TinyIoCContainer.Current.Register<IVinServiceClient, VinServiceClient>();
            TinyIoCContainer.Current.Register<IVinService, VinService>();
            TinyIoCContainer.Current.Register<IVehicleDataServiceClient, VehicleDataServiceClient>();
            TinyIoCContainer.Current.Register<IVehicleDataService, VehicleDataService>();
            TinyIoCContainer.Current.Register<IDTCServiceClient, DTCServiceClient>();
            TinyIoCContainer.Current.Register<IDTCService, DTCService>();
            TinyIoCContainer.Current.Register<IRolesServiceClient, Services.Roles.RolesServiceClient>();
            TinyIoCContainer.Current.Register<IRolesService, RolesService>();
            TinyIoCContainer.Current.Register<IFCSServiceClient, FCSServiceClient>();
            TinyIoCContainer.Current.Register<IFCSService, FCSService>();
            TinyIoCContainer.Current.Register<IVehiclePrivacySettingsServiceClient, VehiclePrivacySettingsServiceClient>();
            TinyIoCContainer.Current.Register<IVehiclePrivacySettingsService, VehiclePrivacySettingsService>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleRemoteOperationsServiceClient, Services.ConnectedVehicle.ConnectedVehicleRemoteOperationsServiceClient>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleSecuritySettingsClient, Services.ConnectedVehicle.ConnectedVehicleSecuritySettingsClient>();
            TinyIoCContainer.Current.Register<IConnectedVehicleSecuritySettingsService, Services.ConnectedVehicle.ConnectedVehicleSecuritySettingsService>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleHealthServiceClient, Services.ConnectedVehicle.ConnectedVehicleHealthServiceClient>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleHealthService, Services.ConnectedVehicle.ConnectedVehicleHealthService>();
            TinyIoCContainer.Current.Register<IConnectedVehicleServiceClient, ConnectedVehicleServiceClient>();
            TinyIoCContainer.Current.Register<IConnectedVehicleDeviceManagementService, ConnectedVehicleDeviceManagementService>();
            TinyIoCContainer.Current.Register<IConnectedVehicleLocationService, ConnectedVehicleLocationService>();
            TinyIoCContainer.Current.Register<Services.ModelHealthSpecifications.IModelHealthSpecificationsServiceClient, Services.ModelHealthSpecifications.ModelHealthSpecificationsServiceClient>();
            TinyIoCContainer.Current.Register<Services.Equipments.IEquipmentServiceClient, Services.Equipments.EquipmentServiceClient>();
            TinyIoCContainer.Current.Register<Services.Equipments.IEquipmentService, Services.Equipments.EquipmentService>();
            TinyIoCContainer.Current.Register<Services.Equipments.IEquipmentTelemetryServiceClient, Services.Equipments.EquipmentTelemetryServiceClient>();
            TinyIoCContainer.Current.Register<Services.Equipments.IEquipmentTelemetryService, Services.Equipments.EquipmentTelemetryService>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleIgnitionSecurityService, Services.ConnectedVehicle.ConnectedVehicleIgnitionSecurityService>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleSummaryServiceClient, Services.ConnectedVehicle.ConnectedVehicleSummaryServiceClient>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleService, Services.ConnectedVehicle.ConnectedVehicleService>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleActiveAlertClient, Services.ConnectedVehicle.ConnectedVehicleActiveAlertClient>();
            TinyIoCContainer.Current.Register<IConnectedVehicleActiveAlertService, ConnectedVehicleActiveAlertService>();
            TinyIoCContainer.Current.Register<WorkPoller.IWorkPoller, WorkPoller.WorkPollerService>().AsSingleton();
            TinyIoCContainer.Current.Register<IPageResolver, PageResolver>();
            // Registers an existing object rather than a type: PopupNavigation.Instance is read
            // once here, and that same object is returned on every resolve of IPopupNavigation.
            TinyIoCContainer.Current.Register<Rg.Plugins.Popup.Contracts.IPopupNavigation>(Rg.Plugins.Popup.Services.PopupNavigation.Instance);
            TinyIoCContainer.Current.Register<INavigationService, NavigationService>();
            TinyIoCContainer.Current.Register<IActiveAlertStateService, ActiveAlertStateService>().AsSingleton();
            TinyIoCContainer.Current.Register<IGeofenceServiceClient, GeofenceServiceClient>();
            TinyIoCContainer.Current.Register<INotificationServiceClient, NotificationServiceClient>();
            TinyIoCContainer.Current.Register<IMaintenanceReminderServiceClient, MaintenanceReminderServiceClient>();
            AppIoC.RegisterSynchronizableRepository<Models.Notifications.Abstractions.NotificationBase, NotificationRepository>();
            AppIoC.RegisterSingletonMultiple<Policies.IKeyAwarePolicyProviderFactory>(typeof(Policies.SynchronizerPolicyProviderFactory));
            TinyIoCContainer.Current.Register<Policies.IPolicyProviderAbstractFactory, Policies.PolicyProviderAbstractFactory>();
            TinyIoCContainer.Current.Register<Policies.IReadOnlyDynamicPolicyRegistry, Policies.ExtendedPolicyRegistry>().AsSingleton();
            AppIoC.RegisterSingletonMultiple<Synchronizer2.ExtendedDataResolvers.ISynchronizableWithExtendedDataResolver>(typeof(Synchronizer2.ExtendedDataResolvers.VehicleExtendedDataResolver));
            // Synchronizer2.ISynchronizer is a different interface from the ISynchronizer
            // registered earlier, with its own singleton implementation. Its policy factories,
            // policy registry and extended data resolvers are registered just above it.
            TinyIoCContainer.Current.Register<Synchronizer2.ISynchronizer, Synchronizer2.Synchronizer>().AsSingleton();
            TinyIoCContainer.Current.Register<IProofOfPossessionServiceClient, ProofOfPossessionServiceClient>();
            TinyIoCContainer.Current.Register<IProofOfPossessionService, ProofOfPossessionService>();
            TinyIoCContainer.Current.Register<INotificationService, NotificationService>();
            TinyIoCContainer.Current.Register<Models.Notifications.Abstractions.IPushNotificationHandlerFactory, Models.Notifications.Factories.NotificationHandlerFactory>();
            // ILocalNotificationHandlerFactory is served by the object resolved for
            // IPushNotificationHandlerFactory, cast to NotificationHandlerFactory, so one factory
            // type handles both push and local notifications. If the push registration ever
            // returns another type, the cast throws InvalidCastException.
            TinyIoCContainer.Current.Register<Models.Notifications.Abstractions.ILocalNotificationHandlerFactory>((c, p) => (Models.Notifications.Factories.NotificationHandlerFactory)c.Resolve<Models.Notifications.Abstractions.IPushNotificationHandlerFactory>());
            TinyIoCContainer.Current.Register<Models.Notifications.IGenericPushNotificationHandler, Models.Notifications.PushNotificationHandlers.GenericPushNotificationHandler>();
            // IgnitionSecurityPushNotificationHandler is registered twice: here under its generic
            // handler interface, and again in the list of handlers that follows.
            TinyIoCContainer.Current.Register<Models.Notifications.Abstractions.IPushNotificationHandler<Models.Notifications.IgnitionSecurityNotification>, Models.Notifications.PushNotificationHandlers.IgnitionSecurityPushNotificationHandler>();
            // Twelve handler types are listed under the non-generic IPushNotificationHandler,
            // alongside the per-notification registrations around it. A new handler type must be
            // added both here and under its own interface if both lookups should find it.
            AppIoC.RegisterSingletonMultiple<Models.Notifications.Abstractions.IPushNotificationHandler>(typeof(Models.Notifications.PushNotificationHandlers.IgnitionSecurityPushNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.LowBatteryPushNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.PreHibernationAlertNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.TalvitraDeviceUpdatePushNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.LocationBumpAlertPushNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.SOSAlertPushNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.PostRideReportPushNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.TalvitraDeviceRemovedNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.DiagnosticTroublePushNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.MileageBasedMaintenanceNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.StopMessagePushNotificationHandler), typeof(Models.Notifications.PushNotificationHandlers.TalvitraDeviceInstalledNotificationHandler));
            // NotificationBase is the key for DefaultNotificationViewModel, the entry for the base
            // notification type.
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.DefaultNotificationViewModel>(nameof(Models.Notifications.Abstractions.NotificationBase));
            // Notification view models are keyed by the model's class name through nameof; for
            // example, GenericNotificationViewModel gets the key "GenericNotification". nameof
            // gives the simple name without its namespace, so each key here has to be unique.
            // Renaming a model class changes its key along with it.
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.GenericNotificationViewModel>(nameof(Models.Notifications.GenericNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.IgnitionSecurityNotificationViewModel>(nameof(Models.Notifications.IgnitionSecurityNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.BumpAlertNotificationViewModel>(nameof(Models.Notifications.BumpAlertNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.GeofenceBreachNotificationViewModel>(nameof(Models.Notifications.GeofenceBreachNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.PostRideReportNotificationViewModel>(nameof(Models.Notifications.PostRideReportNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.SOSAlertNotificationViewModel>(nameof(Models.Notifications.SOSAlertNotification));
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleRemoteWakeService, Services.ConnectedVehicle.ConnectedVehicleRemoteWakeService>();
            TinyIoCContainer.Current.Register<Models.Notifications.ILocationBumpAlertPushNotificationHandler, Models.Notifications.PushNotificationHandlers.LocationBumpAlertPushNotificationHandler>();
            // One handler serves two notification types. The lambdas forward the
            // BumpAlertNotification and GeofenceBreachNotification handler requests to
            // ILocationBumpAlertPushNotificationHandler. This compiles only because that interface
            // converts implicitly to both closed IPushNotificationHandler types.
            TinyIoCContainer.Current.Register<Models.Notifications.Abstractions.IPushNotificationHandler<Models.Notifications.BumpAlertNotification>>((c, p) => c.Resolve<Models.Notifications.ILocationBumpAlertPushNotificationHandler>());
            TinyIoCContainer.Current.Register<Models.Notifications.Abstractions.IPushNotificationHandler<Models.Notifications.GeofenceBreachNotification>>((c, p) => c.Resolve<Models.Notifications.ILocationBumpAlertPushNotificationHandler>());
            TinyIoCContainer.Current.Register<Models.Notifications.Abstractions.IPushNotificationHandler<Models.Notifications.SOSAlertNotification>, Models.Notifications.PushNotificationHandlers.SOSAlertPushNotificationHandler>();
            TinyIoCContainer.Current.Register<Models.Notifications.Abstractions.IPushNotificationHandler<Models.Notifications.PostRideReportNotification>, Models.Notifications.PushNotificationHandlers.PostRideReportPushNotificationHandler>();
            TinyIoCContainer.Current.Register<Models.Notifications.Abstractions.IPushNotificationHandler<Models.Notifications.TalvitraDeviceUpdatedNotification>, Models.Notifications.PushNotificationHandlers.TalvitraDeviceUpdatePushNotificationHandler>();
            // The remaining handlers are registered under their own interfaces; they are the same
            // types that appear in the twelve-type list above.
            TinyIoCContainer.Current.Register<Models.Notifications.ILowBatteryPushNotificationHandler, Models.Notifications.PushNotificationHandlers.LowBatteryPushNotificationHandler>();
            TinyIoCContainer.Current.Register<Models.Notifications.IPreHibernationAlertNotificationHandler, Models.Notifications.PushNotificationHandlers.PreHibernationAlertNotificationHandler>();
            TinyIoCContainer.Current.Register<Models.Notifications.ITalvitraDeviceRemovedNotificationHandler, Models.Notifications.PushNotificationHandlers.TalvitraDeviceRemovedNotificationHandler>();
            TinyIoCContainer.Current.Register<Models.Notifications.IDiagnosticTroublePushNotificationHandler, Models.Notifications.PushNotificationHandlers.DiagnosticTroublePushNotificationHandler>();
            TinyIoCContainer.Current.Register<Models.Notifications.IMileageBasedMaintenanceNotificationHandler, Models.Notifications.PushNotificationHandlers.MileageBasedMaintenanceNotificationHandler>();
            TinyIoCContainer.Current.Register<Models.Notifications.IStopMessagePushNotificationHandler, Models.Notifications.PushNotificationHandlers.StopMessagePushNotificationHandler>();
            TinyIoCContainer.Current.Register<Models.Notifications.ITalvitraDeviceInstalledNotificationHandler, Models.Notifications.PushNotificationHandlers.TalvitraDeviceInstalledNotificationHandler>();
            // More view model keys follow the same nameof pattern. LegacyMaintenanceNotification
            // and LegacyServiceBulletinsNotification get view models here but have no handler in
            // the push handler list.
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.LowBatteryNotificationViewModel>(nameof(Models.Notifications.LowBatteryNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.PreHibernationAlertNotificationViewModel>(nameof(Models.Notifications.PreHibernationAlertNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.TalvitraDeviceRemovedNotificationViewModel>(nameof(Models.Notifications.TalvitraDeviceRemovedNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.TalvitraDeviceUpdatedNotificationViewModel>(nameof(Models.Notifications.TalvitraDeviceUpdatedNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.DiagnosticTroubleNotificationViewModel>(nameof(Models.Notifications.DiagnosticTroubleNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.MileageBasedMaintenanceNotificationViewModel>(nameof(Models.Notifications.MileageBasedMaintenanceNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.StopMessagesNotificationViewModel>(nameof(Models.Notifications.StopMessageNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.TalvitraDeviceInstalledNotificationViewModel>(nameof(Models.Notifications.TalvitraDeviceInstalledNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.LegacyMaintenanceNotificationViewModel>(nameof(Models.Notifications.LegacyMaintenanceNotification));
            AppIoC.RegisterMultiInstance<PageModels.Notifications.Abstractions.NotificationViewModelBase, PageModels.Notifications.LegacyServiceBulletinsNotificationViewModel>(nameof(Models.Notifications.LegacyServiceBulletinsNotification));
            TinyIoCContainer.Current.Register<IGarageService, GarageService>();
            TinyIoCContainer.Current.Register<ITopDrawerNavigationService, TopDrawerNavigationService>();
            TinyIoCContainer.Current.Register<IEntityTypeProcessorService, EntityTypeProcessorService>();
            TinyIoCContainer.Current.Register<Controllers.IMainMapController, Controllers.MainMapController>();
            TinyIoCContainer.Current.Register<IUnfinishedTrackedRideNotification, UnfinishedTrackedRideNotification>();
            // These maintenance and CMS view models go through AppIoC.RegisterMultiInstance
            // without a key, unlike the notification view models, which each carry a type-name
            // key.
            AppIoC.RegisterMultiInstance<PageModels.Maintenance.IServiceIntervalListViewModel, PageModels.Maintenance.ServiceIntervalListViewModel>();
            AppIoC.RegisterMultiInstance<PageModels.Maintenance.IServiceIntervalTaskListViewModel, PageModels.Maintenance.ServiceIntervalTaskListViewModel>();
            AppIoC.RegisterMultiInstance<PageModels.Maintenance.IUpcomingServiceWidgetViewModel, PageModels.Maintenance.UpcomingServiceWidgetViewModel>();
            AppIoC.RegisterMultiInstance<PageModels.Cms.IRideCommandPlusSubscriptionCmsContentViewModel, PageModels.Cms.RideCommandPlusSubscriptionCmsContentViewModel>();
            AppIoC.RegisterMultiInstance<PageModels.Cms.IRideCommandPlusActivationSuccessCmsContentViewModel, PageModels.Cms.RideCommandPlusActivationSuccessCmsContentViewModel>();
            TinyIoCContainer.Current.Register<IRideRecordingStateService, RideRecordingStateService>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleCurrentRidesServiceClient, Services.ConnectedVehicle.ConnectedVehicleCurrentRidesServiceClient>();
            TinyIoCContainer.Current.Register<Services.ConnectedVehicle.IConnectedVehicleCurrentRidesService, Services.ConnectedVehicle.ConnectedVehicleCurrentRidesService>();
            TinyIoCContainer.Current.Register<DalleVik.Portable.IB1DisplayTypeService, DalleVik.Portable.B1DisplayTypeService>();
            TinyIoCContainer.Current.Register<BluetoothLE.IBLEAdapterService, BluetoothLE.BLEAdapterService>();
            TinyIoCContainer.Current.Register<Services.ICheckInMessageServiceClient, Services.CheckInMessageServiceClient>();
            TinyIoCContainer.Current.Register<Services.ICheckInMessageService, Services.CheckInMessageService>();
            TinyIoCContainer.Current.Register<Services.Contentful.IContentfulServiceClient, Services.Contentful.ContentfulServiceClient>();
            TinyIoCContainer.Current.Register<Services.Contentful.IContentfulService, Services.Contentful.ContentfulService>();
            TinyIoCContainer.Current.Register<Services.IDeactivateRideCommandPlusServiceClient, Services.DeactivateRideCommandPlusServiceClient>();
            TinyIoCContainer.Current.Register<Services.IDeactivateRideCommandPlusService, Services.DeactivateRideCommandPlusService>();
            TinyIoCContainer.Current.Register<Services.IDynamicTutorials, Services.DynamicTutorials>();
            TinyIoCContainer.Current.Register<Services.IDynamicTutorialService, Services.DynamicTutorialService>();
            TinyIoCContainer.Current.Register<Services.Equipments.IEquipmentSpecificationsServiceClient, Services.Equipments.EquipmentSpecificationsServiceClient>();
            TinyIoCContainer.Current.Register<Services.IEulaServiceClient, Services.EulaServiceClient>();
            TinyIoCContainer.Current.Register<Services.IEulaService, Services.EulaService>();
            TinyIoCContainer.Current.Register<Services.ILiveRampServiceClient, Services.LiveRampServiceClient>();
            TinyIoCContainer.Current.Register<Storage.ILocalBlobCache, Storage.LocalBlobCache>();
            TinyIoCContainer.Current.Register<Services.IMaintenanceReminderService, Services.MaintenanceReminderService>();
            TinyIoCContainer.Current.Register<Services.IMessageTemplateServiceClient, Services.MessageTemplateServiceClient>();
            TinyIoCContainer.Current.Register<Services.IMessageTemplateService, Services.MessageTemplateService>();
            TinyIoCContainer.Current.Register<DalleVik.Portable.IMiniZeusService, DalleVik.Portable.MiniZeusService>();
            TinyIoCContainer.Current.Register<Services.NADA.INADAServiceClient, Services.NADA.NADAServiceClient>();
            TinyIoCContainer.Current.Register<Services.NADA.INADAService, Services.NADA.NADAService>();
            TinyIoCContainer.Current.Register<Services.INFCService, Services.NFCService>();
            TinyIoCContainer.Current.Register<Ivi.Polaris.IPolarisIviAdapter, Ivi.Polaris.PolarisIviAdapter>();
            TinyIoCContainer.Current.Register<Ivi.Dortabex.V2017.IDortabex2017IviAdapter, Ivi.Dortabex.DortabexIviAdapter>().AsSingleton();
            // The OnRoad2018 adapter is the 2017 adapter singleton cast to DortabexIviAdapter, so
            // both interfaces reach one adapter object. The cast throws InvalidCastException if
            // the 2017 registration is ever changed to another type.
            TinyIoCContainer.Current.Register<Ivi.Dortabex.OnRoad2018.IDortabexOnRoad2018IviAdapter>((c, _) => (Ivi.Dortabex.DortabexIviAdapter)c.Resolve<Ivi.Dortabex.V2017.IDortabex2017IviAdapter>());
            TinyIoCContainer.Current.Register<Ivi.Dortabex.V2016.IDortabex2016IviAdapter, Ivi.Dortabex.V2016.Dortabex2016IviAdapter>().AsSingleton();
            // Open generic: IIviSynchronizer<T> resolves to IviSynchronizer<T> for any T
            // requested.
            TinyIoCContainer.Current.Register(typeof(Ivi.Polaris.IIviSynchronizer<>), typeof(Ivi.IviSynchronizer<>));
            TinyIoCContainer.Current.Register<ILocalyticsBluetoothLogService, LocalyticsBluetoothLogService>();
            TinyIoCContainer.Current.Register<IAddNewVehicleWizard, AddNewVehicleWizard>().AsSingleton();
            // Both display services are registered as classes, so the selecting lambda below can
            // resolve each one by its concrete type and reuse the same singleton.
            TinyIoCContainer.Current.Register<OnRoadVehicleDisplayService>().AsSingleton();
            TinyIoCContainer.Current.Register<OffRoadVehicleDisplayService>().AsSingleton();
            // Picks the display service by SKU at resolve time. IND and SLG get
            // OnRoadVehicleDisplayService; any other SKU, GEM for example, gets
            // OffRoadVehicleDisplayService. The cast on the off-road branch gives the conditional
            // expression a common type.
            TinyIoCContainer.Current.Register<IVehicleDisplayService>((c, _) => AppConfig.AppSku == AppSku.IND || AppConfig.AppSku == AppSku.SLG ? c.Resolve<OnRoadVehicleDisplayService>() : (IVehicleDisplayService)c.Resolve<OffRoadVehicleDisplayService>());
            TinyIoCContainer.Current.Register<Bluetooth.IProxyConnectionManager, Bluetooth.FakeConnectionManager>();
            TinyIoCContainer.Current.Register<DalleVik.Portable.IPublicWaypointService, DalleVik.Portable.PublicWaypointsService>();
            TinyIoCContainer.Current.Register<Services.RideCommandPlus.IRcpSubscriptionServiceClient, Services.RideCommandPlus.RcpSubscriptionServiceClient>();
            TinyIoCContainer.Current.Register<Services.RideCommandPlus.IRcpSubscriptionService, Services.RideCommandPlus.RcpSubscriptionService>();
            TinyIoCContainer.Current.Register<Storage.IRecentSearchRepository, Storage.RecentSearchRepository>();
            TinyIoCContainer.Current.Register<Services.RecentSearches.IRecentSearchService, Services.RecentSearches.RecentSearchService>();
            TinyIoCContainer.Current.Register<Controllers.IRidePlanningMapController, Controllers.RidePlanningMapController>();
            TinyIoCContainer.Current.Register<Services.Conditions.IRidingConditionsRepository, DalleVik.Portable.RidingConditionsRepository>();
            TinyIoCContainer.Current.Register<DalleVik.Portable.IRidingConditionsServiceClient, DalleVik.Portable.RidingConditionsServiceClient>();
            TinyIoCContainer.Current.Register<DalleVik.Portable.IRidingConditionsService, DalleVik.Portable.RidingConditionsService>();
            TinyIoCContainer.Current.Register<Services.IVehicleErrorCodeServiceClient, Services.VehicleErrorCodeServiceClient>();
            TinyIoCContainer.Current.Register<DalleVik.Portable.IVehicleNotificationService, Services.VehicleNotificationService>();
            TinyIoCContainer.Current.Register<Services.IVehicleSettingsServiceClient, Services.VehicleSettingsServiceClient>();
            TinyIoCContainer.Current.Register<Services.IVehicleSettingsService, Services.VehicleSettingsService>();
            TinyIoCContainer.Current.Register<Services.IVehicleSpecsServiceClient, Services.VehicleSpecsServiceClient>();
            TinyIoCContainer.Current.Register<Services.IVehicleSpecsService, Services.VehicleSpecsService>();
            // The factory receives the container's Resolve method group as a delegate, so the view
            // models it creates come from this same container and its registrations.
            TinyIoCContainer.Current.Register<PageModels.IViewModelFactory>((c, _) => new PageModels.ViewModelFactory(c.Resolve));
            TinyIoCContainer.Current.Register<Bluetooth.IWinchCommunicationController, Bluetooth.WinchCommunicationController>();
            TinyIoCContainer.Current.Register<Services.IYouthService, Services.YouthService>();
            TinyIoCContainer.Current.Register<IMultiSelectService, MultiSelectService>().AsSingleton();
            // CrossFingerprint.Current is read each time IFingerprint is resolved rather than
            // captured at registration, so the container returns whatever the plugin exposes at
            // that moment.
            TinyIoCContainer.Current.Register<Plugin.Fingerprint.Abstractions.IFingerprint>((c, p) => Plugin.Fingerprint.CrossFingerprint.Current);

            // ILoginUIService is not registered in this constructor, so it has to be in the
            // container before App is built. Otherwise TinyIoC throws a resolution exception and
            // App fails to start. The user repository is resolved by its concrete Storage type.
            AuthenticationStateMachine.Initialize(TinyIoCContainer.Current.Resolve<Storage.UserRepository>(), TinyIoCContainer.Current.Resolve<ILoginUIService>());
            // Get() is waited on synchronously through Result, which blocks until the stored
            // configuration loads. A null configuration falls through ?. and ?? to false, so with
            // nothing stored the static unit setting starts out non-metric. A faulted task
            // rethrows here wrapped in an AggregateException.
            ModelBase.StaticUseMetricUnits = TinyIoCContainer.Current.Resolve<ConfigurationRepository>().Get().Result?.UseMetricUnits ?? false;

            // Anything logged while the main page is resolved uses the level in effect before the
            // next lines apply Configuration.LogLevel.
            Page mainPage = PageModelBase.ResolveToPage<MainDrawerPageModel>();
            // After the main page, which registers the root navigation the remote operations' alerts navigate with.
            StartRemoteOperations();
            // Splat's locator is separate from the TinyIoC container. If GetService returns null
            // or an object that isn't an ILogger, the as cast leaves logger null and the ?. chain
            // skips setting the level. A logger type without a Level property, or with one that
            // has no setter, is left at its current level.
            ILogger logger = ((IDependencyResolver)Locator.CurrentMutable).GetService(typeof(ILogger)) as ILogger;
            // Splat's ILogger.Level has no setter any more: the level goes to loggers whose own Level has one.
            logger?.GetType().GetProperty(nameof(ILogger.Level))?.SetMethod?.Invoke(logger, new object[] { Configuration.LogLevel });

            // Only GEM starts the link connection at launch, which matches the tab layout: it
            // reads the link state only for GEM. The connection starts after the main page is
            // resolved.
            if (AppConfig.AppSku == AppSku.GEM)
            {
                // Resolved only on GEM, so other SKUs never build a link data handler at startup.
                ILinkDataHandler linkDataHandler = TinyIoCContainer.Current.Resolve<ILinkDataHandler>();
                linkDataHandler.Connect();
            }

            // MainPage is assigned last. It reaches Xamarin.Forms only after the styles,
            // registrations, remote operations and, on GEM, the link connection are in place.
            this.MainPage = mainPage;
        }

        /// <summary>
        /// A partial method declaration: another part of App may supply the body. If none is
        /// supplied, the call in the constructor does nothing.
        /// </summary>
        partial void StartRemoteOperations();

        /// <summary>
        /// The container every registration of the app goes into.
        /// </summary>
        public static TinyIoCContainer IoCContainer => TinyIoCContainer.Current;

        /// <summary>
        /// The analytics client the platform registered.
        /// </summary>
        public static LocalyticsXamarin.Forms.ILocalyticsXamarinForms Localytics => IoCContainer.Resolve<LocalyticsXamarin.Forms.ILocalyticsXamarinForms>();

        /// <summary>
        /// The ride type a profile without one starts with: the app's own SKU.
        /// </summary>
        public static AppSku GetDefaultRideType(ITimeService timeService) => AppConfig.AppSku;

        /// <summary>
        /// Returns the live static queue, not a copy. Readers see events enqueued later, and any
        /// Enqueue or Dequeue they make changes the same history that PostAnalyticsEvent trims.
        /// </summary>
        public static Queue<string> RecentAnalyticEvents
        {
            get
            {
                return recentAnalyticEvents;
            }
        }

        /// <summary>
        /// Called by MessagingCenter for each AnalyticsTrackedMessage sent with the empty-string
        /// key. It reports the event to Xamarin Insights first and then records it in the shared
        /// history.
        /// </summary>
        private void PostAnalyticsEvent(AnalyticsTrackedMessage sender)
        {
            // For example, action "Save" from sender "Settings" gives the title "Save => Settings"
            // and the queue entry "Settings-Save-" followed by the environment.
            var title = sender.AnalyticsAction + " => " + sender.MessageSenderName;

            // Add throws ArgumentException on a repeated key, which cannot happen here because the
            // three keys are fixed and distinct. A null sender name or action is stored as a null
            // value, which Dictionary allows.
            var data = new Dictionary<string, string>();
            data.Add("Class", sender.MessageSenderName);
            data.Add("Action", sender.AnalyticsAction);
            data.Add("Environment", AppConfig.Environment.ToString());

            // The event is tracked before it is queued, so if Track throws, the event never enters
            // the local history.
            Insights.Track(title, data);

            // The environment is formatted with the enum's ToString, the same text sent as the
            // Environment property above, so history entries and Insights data agree.
            var eventString = string.Format("{0}-{1}-{2}", sender.MessageSenderName, sender.AnalyticsAction, AppConfig.Environment);
            recentAnalyticEvents.Enqueue(eventString);
            // Enqueue first, then trim. The queue briefly holds 31 and settles at the 30 most
            // recent events.
            if (recentAnalyticEvents.Count > 30)
            {
                // Dequeue drops the oldest entry, since Queue is first in, first out. Only one
                // entry is removed per call, so the bound of 30 holds only while every addition
                // comes through this method.
                recentAnalyticEvents.Dequeue();
            }
        }

        /// <summary>
        /// Builds three implicit styles, ones with no key, which Xamarin.Forms applies to every
        /// control of exactly the target type. Subclasses of Button or NavigationPage keep their
        /// defaults unless a style sets ApplyToDerivedTypes.
        /// </summary>
        private void SetStyles()
        {
            // Assigning a new dictionary discards any resources already on the application, so
            // styles added anywhere else have to come after this call.
            Application.Current.Resources = new ResourceDictionary();

            /* Button colortheme */
            var buttonStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = ColorPalette.PrimaryAppColor},
                    new Setter {Property = Button.FontAttributesProperty, Value = FontAttributes.Bold},
                    new Setter {Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Button))},
                    new Setter {Property = Button.TextColorProperty, Value = Color.White}
                }
            };

            // Only the tint is styled on SegmentControl. It uses the same primary color as the
            // button background, so the two controls match.
            var segmentControlTintColor = new Style(typeof(DalleVik.Portable.Controls.SegmentControl))
            {
                Setters =
                {
                    new Setter {Property = DalleVik.Portable.Controls.SegmentControl.TintColorProperty, Value = ColorPalette.PrimaryAppColor},
                }
            };

            // The setters apply to the NavigationPage element itself. Pages pushed inside it are
            // separate elements and do not take its background from this style.
            var navigationPageStyle = new Style(typeof(NavigationPage))
            {
                Setters =
                {
                    new Setter {Property = NavigationPage.BarTextColorProperty, Value = ColorPalette.White},
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = ColorPalette.NavBarBackground},
                }
            };

            // Adding a Style without a key stores it under its target type's name, so a second
            // implicit style for the same type would throw on Add. Each of the three types appears
            // only once.
            Application.Current.Resources.Add(buttonStyle);
            Application.Current.Resources.Add(segmentControlTintColor);
            Application.Current.Resources.Add(navigationPageStyle);
        }
    }
}
