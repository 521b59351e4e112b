/*
 * Backs the main map page: it holds the map camera model, the map plugins, the open drawer and the
 * commands the view binds to. The view assigns MapOperations, and that setter passes the same map
 * handle to the annotation managers and the buddy track service and hooks OnViewUpdated to
 * view-region changes. OnViewUpdated stores center, zoom, follow and course-up state and sets a
 * dirty flag; a background loop started in the constructor checks that flag every three seconds
 * and writes the values into the configuration. Drawers are swapped by a
 * NavigateToMapItemDetailMessage subscription or closed by ShowFullMapCommand. Setting MapShowing
 * to true schedules either the disclaimer drawer or a one-time offline-maps offer, depending on
 * the app SKU.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using System.Collections.Generic;
using System.Threading.Tasks;
using XLabs.Platform.Services;
using Xamarin.Forms;
using Splat;
using System;
using System.Linq;

namespace DalleVik.Portable.PageModels
{
	/// <summary>
	/// IsGuest, DialogService, UserRepository and SignUpSignInCommand are not declared here and are
	/// used as inherited members of PostSplashPageModel.
	/// </summary>
	public class MapPageModel : PostSplashPageModel, IEnableLogger, Pages.ILazyInitializeAsync
	{
		public MapPageModel(
			AuthenticationStateMachine authenticationStateMachine,
			UserRepository userRepository,
			ConfigurationRepository configRepository,
			ILoginUIService loginUIService,
			INetwork network,
			RideRecordingServiceBase rideRecordingService,
			POISearchServiceBase searchService,
			BuddyTrackServiceBase buddyTrackService,
			BuddyTrackAnnotationManager buddyTrackAnnotationManager,
			RideAnnotationManager rideAnnotationManager,
			TrailSystemAnnotationManager trailSystemAnnotationManager,
			WaypointAnnotationManager waypointAnnotationManager,
			OfflineMapManager mapManager,
			IAuthenticationService authenticationService,
			IRideRecordingStateService rideRecordingStateService,
			IThreadInvocationHelper threadHelper)
			: base(authenticationStateMachine, configRepository, loginUIService, network, userRepository)
		{
			AuthenticationService = authenticationService;
			RideRecordingStateService = rideRecordingStateService;
			// Mapbox must exist before the plugins are created below, because each plugin is
			// initialized with it.
			Mapbox = new MapViewModel(threadHelper);
			RideRecordingService = rideRecordingService;
			ConfigRepository = configRepository;
			Gauges = new GaugeClusterViewModel();
			this.searchService = searchService;
			this.buddyTrackService = buddyTrackService;
			this.waypointAnnotationManager = waypointAnnotationManager;
			this.rideAnnotationManager = rideAnnotationManager;
			this.trailSystemAnnotationManager = trailSystemAnnotationManager;
			this.buddyTrackAnnotationManager = buddyTrackAnnotationManager;
			this.mapManager = mapManager;

			// The save loop below writes nothing until OnViewUpdated sets this flag.
			viewChanged = false;

			// The main map controller opens its drawers here (a model's drawer takes its Guid, as the map's own drawers do)
			// and stops group zoom, with the plugins the controller looks for.
			var drawers = TinyIoC.TinyIoCContainer.Current.Resolve<DrawerMapPlugin>();
			// Finds the first public method on PageModelBaseExtension whose first parameter is
			// PageModelBase, closes it over the requested drawer type and invokes it statically
			// with this page model, the parameter and true. A ModelBase that is not an Annotation
			// is replaced by its Guid; annotations and any other values pass through unchanged.
			drawers.ShowDrawerRequested += (drawerType, parameter, addAsChild) => typeof(PageModelBaseExtension).GetMethods()
				.First(m => m.GetParameters()[0].ParameterType == typeof(PageModelBase)).MakeGenericMethod(drawerType)
				.Invoke(null, new[] { this, parameter is ModelBase model && !(model is Annotation) ? model.Guid : parameter, true });
			MapPlugins = new MapPlugin[] { drawers, TinyIoC.TinyIoCContainer.Current.Resolve<MapTab.MapPlugins.GroupRideZoomToGroupMapPlugin>() };
			foreach (var plugin in MapPlugins)
				plugin.Initialize(Mapbox);

			// An open drawer that is not already closing is finished through its DoneCommand
			// before the new one replaces it, so two drawers never stay open at once.
			this.SubscribeOnMainThread<NavigateToMapItemDetailMessage>(msg =>
			{
				if (CurrentDrawerViewModel != null && !CurrentDrawerViewModel.IsClosing)
				{
					CurrentDrawerViewModel.DoneCommand.Execute(null);
				}

				// A NoDrawerViewModel is a request to show no drawer, so the slot is cleared
				// instead of holding it.
				if (msg.ViewModel is NoDrawerViewModel)
				{
					CurrentDrawerViewModel = null;
				}
				else
				{
					CurrentDrawerViewModel = msg.ViewModel;
				}
			});

			this.SubscribeOnMainThread<ChangeMapCrosshairMessage>(msg => ShowCrosshair = msg.ShowCrosshair);
			this.SubscribeOnMainThread<OrientationChangeMessage>(msg => ShowDrivingView = msg.IsLandscape);
			this.SubscribeOnMainThread<AuthenticationStateChangedMessage>(async msg =>
			{
				// When no user is stored, isPreviewFeatureUser keeps its previous value; the two
				// notifications still fire because both properties also depend on IsGuest.
				User user = await UserRepository.Get();
				if (user != null)
				{
					isPreviewFeatureUser = user.IsPreviewFeatureUser;
				}

				RaisePropertyChanged(nameof(AddWaypointForAuthenticatedUser));
				RaisePropertyChanged(nameof(ShouldShowBuddyTrack));
			});

			// Store last viewing location and zoom level every three seconds
			_ = Task.Run(async () =>
			{
				// The loop has no exit condition. The flag is cleared before the upsert, so a view
				// change that arrives during the write is saved on the next cycle. For example,
				// pans at 0.5 s and 1.2 s produce a single upsert at 3 s holding the later values.
				while (true)
				{
					await Task.Delay(3000);
					if (viewChanged)
					{
						viewChanged = false;
						await ConfigRepository.Upsert(config =>
						{
							config.LastMapCenterCoordinate = lastCenter;
							config.LastMapZoomLevel = lastZoom;
							config.LastFollowMode = lastFollowMode;
							config.LastCourseUpMode = courseUpMode;
						});
					}
				}
			});
		}

		#region View Model Properties

		/// <summary>
		/// The camera of the map on this page, kept current from the map's view region changes.
		/// </summary>
		public MapViewModel Mapbox { get; }

		/// <summary>
		/// The plugins the main map controller uses on this map.
		/// </summary>
		public IEnumerable<MapPlugin> MapPlugins { get; }

		public IAuthenticationService AuthenticationService { get; }

		public IRideRecordingStateService RideRecordingStateService { get; }

		public CommandEx LoginCommand => SignUpSignInCommand;

		/// <summary>
		/// Opens the issue report at the centre of the map.
		/// </summary>
		public CommandEx ShowSendFeedbackCommand => showSendFeedbackCommand ?? (showSendFeedbackCommand =
			new CommandEx(async () => await NavigateToModal<ReportIssuePageModel>(Mapbox.CurrentCamera.Center, true), null, nameof(ShowSendFeedbackCommand)));

		/// <summary>
		/// Assigned once from the constructor; the setter raises a change only when the reference
		/// differs.
		/// </summary>
		public ConfigurationRepository ConfigRepository
		{
			get
			{
				return configRepository;
			}

			private set
			{
				if (configRepository != value)
				{
					configRepository = value;
					RaisePropertyChanged(nameof(ConfigRepository));
				}
			}
		}

		public RideRecordingServiceBase RideRecordingService
		{
			get
			{
				return rideRecordingService;
			}

			private set
			{
				if (rideRecordingService != value)
				{
					rideRecordingService = value;
					RaisePropertyChanged(nameof(RideRecordingService));
				}
			}
		}

		public GaugeClusterViewModel Gauges
		{
			get
			{
				return gauges;
			}

			private set
			{
				if (gauges != value)
				{
					gauges = value;
					RaisePropertyChanged(nameof(Gauges));
				}
			}
		}

		public bool ShowCrosshair
		{
			get
			{
				return showCrosshair;
			}

			set
			{
				if (showCrosshair != value)
				{
					showCrosshair = value;
					RaisePropertyChanged(nameof(ShowCrosshair));
				}
			}
		}

		public bool ShowDrivingView
		{
			get
			{
				return showDrivingView;
			}

			set
			{
				// The buddy track command's CanExecute reads ShowDrivingView, so the command and
				// ShouldShowBuddyTrack are re-raised along with the flag.
				if (showDrivingView != value)
				{
					showDrivingView = value;
					RaisePropertyChanged(nameof(ShowBuddyTrackCommand));
					RaisePropertyChanged(nameof(ShouldShowBuddyTrack));
					RaisePropertyChanged(nameof(ShowDrivingView));
				}
			}
		}

		/// <summary>
		/// Unlike the cached commands, this getter builds a new CommandEx on every read.
		/// </summary>
		public CommandEx NavigateToRecordingTab => new CommandEx(() => this.Publish(new NavigateToRecordTabMessage()), nameof(NavigateToRecordingTab));

		public DrawerViewModel CurrentDrawerViewModel
		{
			get
			{
				return currentDrawerViewModel;
			}

			private set
			{
				if (currentDrawerViewModel != value)
				{
					currentDrawerViewModel = value;
					RaisePropertyChanged(nameof(CurrentDrawerViewModel));
				}
			}
		}

		/// <summary>
		/// Buddy track is offered only outside the landscape driving view, to signed-in users with
		/// the preview-feature flag.
		/// </summary>
		public CommandEx ShowBuddyTrackCommand => showBuddyTrackCommand ?? (showBuddyTrackCommand =
						new CommandEx(() => this.NavigateToModal<BuddyTrackPageModel>(true),
						(() => !ShowDrivingView && !IsGuest && isPreviewFeatureUser),
						nameof(ShowBuddyTrackCommand)));

		public bool ShouldShowBuddyTrack => ShowBuddyTrackCommand.CanExecute(null);

		public CommandEx ShowPointsOfInterestCommand
		{
			get
			{
				return showPointsOfInterestCommand ?? (showPointsOfInterestCommand =
					new CommandEx(async () =>
					{
						await ShowPointsOfInterest();
					}, null, nameof(ShowPointsOfInterestCommand)));
			}
		}

		/// <summary>
		/// Works as a toggle: a second request at the same center with results showing only clears
		/// them, and any other request replaces the old results with a new search of the visible
		/// area.
		/// </summary>
		private async Task ShowPointsOfInterest()
		{
			// Closes any open drawer first; the command is not awaited, so the search starts while
			// the drawer closes.
			ShowFullMapCommand.Execute(null);

			var clearingSearchResults = false;

			// Without a map handle there is no center or bounding box, so nothing is removed or
			// searched.
			if (mapOperations == null)
			{
				return;
			}

			// If we have already searched in this spot, just take away search annotations
			if (positionOfLastShowPOIRequest.Equals(mapOperations.MapCenterCoordinate) &&
				pointOfInterestAnnotations.Count > 0)
			{
				this.Log().Info("Just clearing points of interest since map hasn't moved and we have results already.");
				DialogService.InfoToast("(Clearing points of interest)", null, 2000);
				clearingSearchResults = true;
			}

			if (!clearingSearchResults)
			{
				DialogService.InfoToast("Searching", "(Finding area businesses)", 3000);
			}

			// Existing annotations get removed
			MapOperations.RemoveAnnotations(pointOfInterestAnnotations);
			// Removal runs for both cases, so a new search replaces earlier results instead of
			// stacking on them.
			pointOfInterestAnnotations.Clear();

			if (!clearingSearchResults)
			{
				// The center is recorded before searching, so pressing again without moving the
				// map takes the clearing branch.
				positionOfLastShowPOIRequest = mapOperations.MapCenterCoordinate;
				MapOperations.GetBoundingBoxForVisibleMap(out GeoCoordinate upperLeftCoordinate, out GeoCoordinate lowerRightCoordinate);

				Tuple<List<PointOfInterest>, bool> pois = null;

				try
				{
					// Only UserReadyException is caught; its message is shown and pois stays null,
					// so no annotations are added.
					pois = await searchService.StartPOISearch(upperLeftCoordinate, lowerRightCoordinate);
				}
				catch (UserReadyException e)
				{
					DialogService.Alert(e.Message);
				}

				if (pois != null)
				{
					// Item1 holds the results and Item2 selects the message: with 12 results and
					// Item2 false, the toast reads "Showing 12 offline results".
					pointOfInterestAnnotations = pois.Item1;

					if (pois.Item1.Count == 0)
					{
						DialogService.InfoToast("Searching", "No results found - try different area", 3000);
					}
					else if (!pois.Item2)
					{
						DialogService.InfoToast("Searching", $"Showing {pois.Item1.Count} offline results", 3000);
					}
					else
					{
						DialogService.InfoToast("Searching", $"Showing {pois.Item1.Count} results in the area", 4000);
					}

					MapOperations.AddAnnotations(pointOfInterestAnnotations, true);
				}

				DialogService.HideLoading();
			}
		}

		/// <summary>
		/// Turning on follow mode moves the map to the user's position.
		/// </summary>
		public CommandEx LocateUserCommand => locateUserCommand ?? (locateUserCommand = new CommandEx(() => MapOperations.FollowUserMode = true, nameof(LocateUserCommand)));

		public CommandEx Toggle2D3DModeCommand
		{
			get
			{
				return toggle2D3DModeCommand ?? (toggle2D3DModeCommand =
					new CommandEx(() =>
					{
						// threeDMode is tracked locally alongside the map's own toggle. Entering
						// 3D raises the zoom to at least 15: zoom 12 becomes 15, and zoom 17
						// stays. Leaving 3D leaves the zoom unchanged.
						MapOperations.Toggle2D3DMode();
						threeDMode = !threeDMode;
						if (threeDMode &&
							MapOperations.ZoomLevel < 15f)
						{
							MapOperations.ZoomLevel = 15f;
						}

						RaisePropertyChanged(nameof(Toggle2D3DImage));
					}, nameof(Toggle2D3DModeCommand)));
			}
		}

		private bool threeDMode = false;
		/// <summary>
		/// The "off" image is shown while 3D mode is on, so the button offers the switch back.
		/// </summary>
		public ImageSource Toggle2D3DImage => threeDMode ? ImageSource.FromResource("DalleVik.Portable.Resources.ThreeDToggleOff.png") : ImageSource.FromResource("DalleVik.Portable.Resources.ThreeDToggle.png");

		public CommandEx ToggleHeadingModeCommand => toggleHeadingModeCommand ?? (toggleHeadingModeCommand = new CommandEx(() => MapOperations.ToggleHeadingMode(), nameof(ToggleHeadingModeCommand)));

		public CommandEx ShowAnnotationCommand
		{
			get
			{
				return showAnnotationCommand ?? (showAnnotationCommand =
					new CommandEx((annotation) =>
					{
						// Points of interest are highlighted and passed to the drawer as the
						// annotation itself. Waypoint, ride and trail system annotations pass
						// their ModelGuid, and any other type does nothing.
						if (annotation is PointOfInterest)
						{
							mapOperations.AddHighlightToAnnotation(((Annotation)annotation).Id);
							this.NavigateToMapDrawer<PointOfInterestDrawerViewModel>(annotation, true);
						}

						else if (annotation is WaypointAnnotation)
						{
							this.NavigateToMapDrawer<WaypointDrawerViewModel>(((Annotation)annotation).ModelGuid, true);
						}

						else if (annotation is RideAnnotation)
						{
							this.NavigateToMapDrawer<RideDrawerViewModel>(((Annotation)annotation).ModelGuid, true);
						}

						else if (annotation is TrailSystemAnnotation)
						{
							this.NavigateToMapDrawer<TrailSystemDrawerViewModel>(((Annotation)annotation).ModelGuid, true);
						}
					}, nameof(ShowAnnotationCommand)));
			}
		}

		public CommandEx ShowFullMapCommand
		{
			get
			{
				return showFullMapCommand ?? (showFullMapCommand =
					new CommandEx(async () =>
					{
						if (CurrentDrawerViewModel != null)
						{
							// IsClosing is set first so the drawer message handler does not run
							// DoneCommand a second time. The slot is cleared only after that
							// execution has finished.
							CurrentDrawerViewModel.IsClosing = true;
							CurrentDrawerViewModel.DoneCommand.Execute(null);
							await CurrentDrawerViewModel.DoneCommand.LastExecutionStatus;
							CurrentDrawerViewModel = null;
						}
					}, null, nameof(ShowFullMapCommand)));
			}
		}

		/// <summary>
		/// Guests get a login prompt in place of the waypoint command;
		/// AuthenticationStateChangedMessage re-raises this property.
		/// </summary>
		public CommandEx AddWaypointForAuthenticatedUser => IsGuest ? ConfirmLoginCommand : AddWaypointCommand;

		public CommandEx AddWaypointCommand => waypointAnnotationManager.AddWaypointCommand;

		public CommandEx ConfirmLoginCommand
		{
			get
			{
				return confirmLogginCommand ?? (confirmLogginCommand =
					new CommandEx(async () =>
					{
						var result = await DialogService.ConfirmAsync("Sign in to create waypoints that mark important spots on the map.", "Please Login", "Login", "Continue as Guest");
						// Choosing "Login" starts the inherited sign-up/sign-in flow; "Continue as
						// Guest" does nothing.
						if (result) SignUpSignInCommand.Execute(null);
					}, null, nameof(ConfirmLoginCommand)));
			}
		}

		/// <summary>
		/// Static, so the offline-maps offer is shown at most once per process, even across
		/// instances of this page model.
		/// </summary>
		private static bool alreadyOfferedOfflineMaps = false;

		public IMapOperations MapOperations
		{
			get
			{
				return mapOperations;
			}

			set
			{
				// The old handle is unsubscribed before the swap, so view updates come only from
				// the current map. The command properties are raised because their actions call
				// MapOperations. Every annotation manager and the buddy track service receive the
				// same handle, so their annotations go on this map.
				if (mapOperations != value)
				{
					if (mapOperations != null)
					{
						mapOperations.OnViewRegionChanged -= OnViewUpdated;
					}

					mapOperations = value;

					RaisePropertyChanged(nameof(LocateUserCommand));
					RaisePropertyChanged(nameof(Toggle2D3DModeCommand));
					RaisePropertyChanged(nameof(ToggleHeadingModeCommand));
					RaisePropertyChanged(nameof(ShowAnnotationCommand));
					RaisePropertyChanged(nameof(MapOperations));

					waypointAnnotationManager.MapOperations = value;
					rideAnnotationManager.MapOperations = value;
					trailSystemAnnotationManager.MapOperations = value;
					buddyTrackAnnotationManager.MapOperations = value;
					buddyTrackService.MapOperations = value;

					mapOperations.OnViewRegionChanged += OnViewUpdated;
				}
			}
		}

		public bool MapShowing
		{
			get
			{
				return mapShowing;
			}

			set
			{
				if (mapShowing != value)
				{
					mapShowing = value;
					RaisePropertyChanged(nameof(MapShowing));

					// Runs only when the value flips to true. The called methods check mapShowing
					// again after the delay, so a map hidden in the meantime shows nothing.
					if (mapShowing)
					{
						Task.Run(async () =>
						{
							// Wait 5 seconds for all state reloading to finish
							await Task.Delay(5000);

							if (AppConfig.AppSku == AppSku.GEM)
							{
								// Show modal gem disclaimer if appropriate
								await ShowGemDisclaimer();
							}
							else
							{
								// Offer to install offline maps if appropriate
								OfferOfflineMapManager();
							}
						});
					}
				}
			}
		}

		/// <summary>
		/// The preview flag is only ever raised to true here. Group ride tracking restarts whenever
		/// the stored configuration has buddy tracking on.
		/// </summary>
		protected async override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
		{
			var user = await UserRepository.Get();
			var config = await ConfigRepository.Get();
			if (user != null)
			{
				if (user.IsPreviewFeatureUser)
				{
					isPreviewFeatureUser = true;
					RaisePropertyChanged(nameof(ShouldShowBuddyTrack));
				}
			}

			if (config.BuddyTrackingOn)
			{
				await buddyTrackService.StartGroupRideTracking();
			}
		}

		private async Task ShowGemDisclaimer()
		{
			// The disclaimer opens when the guest has not seen it this way and there is either no
			// stored user or a user who has not seen it.
			if (mapShowing && !DisclaimerDrawerViewModel.GuestHasSeenDisclaimer)
			{
				var user = await UserRepository.Get();

				if (user == null || !user.HasSeenGemDisclaimer)
				{
					this.NavigateToMapDrawer<DisclaimerDrawerViewModel>(null, true);
				}
			}
		}

		private void OfferOfflineMapManager()
		{
			if (alreadyOfferedOfflineMaps)
			{
				return;
			}

			if (mapShowing)
			{
				// The flag is set before packages are checked, so a device that already has maps
				// is not asked again later either.
				alreadyOfferedOfflineMaps = true;

				string[] packages = mapManager.InstalledPackages();

				if (packages.Count() <= 0)
				{
					// The drawer calls this with the user's answer; only a yes opens the offline
					// map manager as a modal.
					Action<bool> takeAction = (yes) =>
						{
							if (yes)
							{
								this.NavigateToModal<OfflineMapPageModel>(true);
							}
						};

					this.NavigateToMapDrawer<OfflineMapDrawerViewModel>(takeAction, false);
				}
			}
		}

		/// <summary>
		/// The camera updates at once, while saving to the configuration waits for the background
		/// loop.
		/// </summary>
		private void OnViewUpdated(GeoCoordinate center, float zoom, bool follow, bool courseUp)
		{
			lastCenter = center;
			lastZoom = zoom;
			lastFollowMode = follow;
			courseUpMode = courseUp;
			viewChanged = true;
			Mapbox.CurrentCamera = new CameraState(zoom, center);
		}

		#endregion

		#region Utilities

		private ConfigurationRepository configRepository;
		private RideRecordingServiceBase rideRecordingService;
		private GaugeClusterViewModel gauges;
		private bool showCrosshair;
		private bool showDrivingView;
		private DrawerViewModel currentDrawerViewModel;

		private IMapOperations mapOperations;
		private POISearchServiceBase searchService;
		private BuddyTrackServiceBase buddyTrackService;

		/// <summary>
		/// Holds the map center of the last search, which lets a repeat request at the same spot
		/// clear the results.
		/// </summary>
		private GeoCoordinate positionOfLastShowPOIRequest;
		private WaypointAnnotationManager waypointAnnotationManager;
		private RideAnnotationManager rideAnnotationManager;
		private TrailSystemAnnotationManager trailSystemAnnotationManager;
		private BuddyTrackAnnotationManager buddyTrackAnnotationManager;
		private OfflineMapManager mapManager;
		private List<PointOfInterest> pointOfInterestAnnotations = new List<PointOfInterest>();

		private bool mapShowing;
		private bool isPreviewFeatureUser;

		private GeoCoordinate lastCenter;
		private float lastZoom;
		private bool lastFollowMode;
		private bool courseUpMode;
		private bool viewChanged;

		#endregion

		#region commands

		private CommandEx toggle2D3DModeCommand;
		private CommandEx locateUserCommand;
		private CommandEx toggleHeadingModeCommand;
		private CommandEx showBuddyTrackCommand;
		private CommandEx showPointsOfInterestCommand;
		private CommandEx showAnnotationCommand;
		private CommandEx showFullMapCommand;
		private CommandEx confirmLogginCommand;
		private CommandEx showSendFeedbackCommand;

		#endregion

		// The tabs' lazy-pages behavior sets the state; the main map controller waits for IsLoaded.
		LazyInitializeState lazyInitializeState;
		public LazyInitializeState LazyInitializeState
		{
			get => lazyInitializeState;
			set { lazyInitializeState = value; RaisePropertyChanged(nameof(LazyInitializeState)); }
		}
		/// <summary>
		/// Loading counts as finished whether initialization succeeded or failed. InitializeAsync
		/// does no work and completes with true at once.
		/// </summary>
		public bool IsLoaded => lazyInitializeState == LazyInitializeState.Initialized || lazyInitializeState == LazyInitializeState.InitializedWithError;
		public int LoadPriority => 0;
		public Task<bool> InitializeAsync() => Task.FromResult(true);
	}
}
