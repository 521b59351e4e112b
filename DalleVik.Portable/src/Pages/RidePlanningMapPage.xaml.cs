/*
 * Hosts the ride-planning map page. At construction it adds a sliding top drawer and a location
 * marker to its grid. It holds its page model only through a weak reference. While shown, it locks
 * orientation to portrait and listens to the page model. When the drawer handler's current top
 * drawer view model changes, it slides the old drawer out, resolves a new view from the view
 * model's type name and slides it in. Event-hub messages show, recolour or hide the marker.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

using Splat;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RidePlanningMapPage : PageBase
    {
        /// <summary>
        /// Prepended by ResolveToView to a view type name to build the full type name passed to
        /// Type.GetType.
        /// </summary>
        private const string NameSpacePrefix = "DalleVik.Portable.Pages.";
        private static readonly double ButtonSize = 45;
        /// <summary>
        /// 45 * 2.3 = 103.5 units.
        /// </summary>
        private static readonly double ToolsMenuButtonWidth = ButtonSize * 2.3;

        private readonly DeviceInformationServiceBase device;
        private readonly IFeatureService featureService;
        private readonly INetworkConnectivityService networkService;
        private readonly IRideTypeService rideTypeService;
        private readonly IEventHub eventHub;
        private readonly IThreadInvocationHelper threadHelper;
        private DrawerSlideView slideViewTopDrawer;
        private SetLocationMarker setLocationMarker;

        /// <summary>
        /// Defaults to -1.0 until the constructor first computes the value.
        /// </summary>
        public static readonly BindableProperty MaxHeightPanelProperty = BindableProperty.Create(nameof(MaxHeightPanel), typeof(double), typeof(ResizablePanelView), -1.0, BindingMode.OneWay);

        public RidePlanningMapPage(DeviceInformationServiceBase device, IFeatureService featureService, RidePlanningMapPageModel pageModel, INetworkConnectivityService networkService, IRideTypeService rideTypeService, IEventHub eventHub, IThreadInvocationHelper threadHelper) : base(pageModel)
        {
            this.device = device;
            this.featureService = featureService;
            // Stored weakly, so PageModel returns null once the model has been collected or after
            // CleanUp clears this reference.
            this.weakPageModel = new WeakReference<RidePlanningMapPageModel>(pageModel);
            this.networkService = networkService;
            this.rideTypeService = rideTypeService;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;

            this.InitializeComponent();

            this.PropertyChanged += this.RidePlanningMapPage_PropertyChanged;

            // The drawer is added before the marker and both go into grid cell 0,0, so the marker
            // is later in the child order.
            this.AddTopDrawerGrid();

            this.AddSetLocationMarkerToPageGrid();

            // Computed once here, then recomputed in OnPropertyChanged whenever Height or Width
            // change.
            this.MaxHeightPanel = GetMaxInfoPanelHeight();

            // register for control point marker      SubscribeOnUiThread
            this.eventHub.SubscribeOnUiThread<SetLocationMarkerMessage>((msg) => this.SetControlPointMarkerMessageReceived(msg));
        }

        private RidePlanningMapPageModel PageModel
        {
            get
            {
                if (this.weakPageModel != null && this.weakPageModel.TryGetTarget(out var result))
                {
                    return result;
                }

                return null;
            }
        }

        private WeakReference<RidePlanningMapPageModel> weakPageModel;

        public double ToolsMenuWidth
        {
            get
            {
                // Converts pixel width to device-independent units. For example, 640 px at density
                // 2 gives 320, which counts as narrow and yields 108.5 instead of 103.5.
                if (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density <= 320)
                {
                    return ToolsMenuButtonWidth + 5;
                }

                return ToolsMenuButtonWidth;
            }
        }

        public double MaxHeightPanel
        {
            get { return (double)this.GetValue(MaxHeightPanelProperty); }
            protected set
            {
                // Skips SetValue and the notification when the value is unchanged. The name raised
                // below is neither Height nor Width, so it does not trigger another recomputation.
                if (this.MaxHeightPanel == value)
                {
                    return;
                }

                this.SetValue(MaxHeightPanelProperty, value);
                this.OnPropertyChanged(nameof(this.MaxHeightPanel));
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();

            // Detaches the handlers attached in OnAppearing. This goes through PageModel, so the
            // model must still be reachable when CleanUp runs.
            this.PageModel.OnPlannedRideNameChanged -= this.PageModelOnOnPlannedRideNameChanged;
            this.PageModel.MapDrawerHandler.PropertyChanged -= this.PageModelMapDrawerHandlerPropertyChanged;

            if (this.TopDrawerView != null)
            {
                this.TopDrawerView.BindingContext = null;
                this.TopDrawerView = null;
            }

            this.weakPageModel = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the unlock message published in OnDisappearing.
            this.eventHub.Publish(new LockOrientationMessage(DisplayOrientation.Portrait));

            // These handlers are attached on every appearance, detached first so only one copy is
            // held, and removed in CleanUp.
            this.PageModel.OnPlannedRideNameChanged -= this.PageModelOnOnPlannedRideNameChanged;
            this.PageModel.OnPlannedRideNameChanged += this.PageModelOnOnPlannedRideNameChanged;
            this.PageModel.MapDrawerHandler.PropertyChanged -= this.PageModelMapDrawerHandlerPropertyChanged;
            this.PageModel.MapDrawerHandler.PropertyChanged += this.PageModelMapDrawerHandlerPropertyChanged;

            // Queued through the thread helper rather than run inline within OnAppearing.
            threadHelper.BeginInvoke(() =>
                {
                    this.PageModel.SetStartingTrailOpacity();
                }
            );
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            eventHub.Publish(new UnlockOrientationMessage());
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // A size change alters the page Height used by GetMaxInfoPanelHeight.
            if (propertyName == HeightProperty.PropertyName || propertyName == WidthProperty.PropertyName)
            {
                this.MaxHeightPanel = GetMaxInfoPanelHeight();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true keeps the default back navigation from running. Leaving the page is
            // left to DoneCommand.
            this.PageModel.DoneCommand.Execute(null);
            return true;
        }

        private double GetMaxInfoPanelHeight()
        {
            // Takes a 4:3 area based on the display's pixel width, converts it to
            // device-independent units and subtracts it from the page height. For example, width
            // 1080 px, density 3 and Height 700 give 1080 / 4 * 3 = 810, then 810 / 3 = 270, so
            // the result is 430.
            var screenHeight = DeviceDisplay.MainDisplayInfo.Width / 4 * 3;
            return Height - (screenHeight / DeviceDisplay.MainDisplayInfo.Density);
        }

        private void PageModelOnOnPlannedRideNameChanged(string plannedRideName)
        {
            this.routeDetailsPanel.SetPlannedRideName(plannedRideName);
        }

        private async void PageModelMapDrawerHandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the current top drawer view model swaps the drawer. Other handler
            // property changes are ignored.
            if (e.PropertyName == nameof(MapDrawerHandler.CurrentTopDrawerViewModel))
            {
                await this.CurrentTopDrawerViewModelChanged();
            }
        }

        private TopDrawerView topDrawerView;
        public TopDrawerView TopDrawerView
        {
            get
            {
                return this.topDrawerView;
            }
            set
            {
                if (Equals(topDrawerView, value))
                {
                    return;
                }
                topDrawerView = value;
                OnPropertyChanged(nameof(this.TopDrawerView));
            }
        }

        public static View ResolveToView(ViewModelBase viewModel)
        {
            // Every "Model" in the type name is removed and the result is looked up in this
            // namespace. For example, "FooDrawerViewModel" becomes
            // "DalleVik.Portable.Pages.FooDrawerView".
            var viewName = viewModel.GetType().Name.Replace("Model", string.Empty);
            var type = Type.GetType(NameSpacePrefix + viewName);
            try
            {
                // The view model is passed as the constructor argument named "viewModel" and is
                // also set as the view's binding context.
                var view = (View)AppIoC.Resolve(type, new TinyIoC.NamedParameterOverloads { { "viewModel", viewModel } });
                view.BindingContext = viewModel;
                return view;
            }
            catch (TinyIoC.TinyIoCResolutionException ex)
            {
                // Returns null only when the exception two levels down is an
                // InvalidOperationException mentioning Xamarin.Forms.Init. Every other resolution
                // failure is rethrown.
                var resolutionException = ex.InnerException;
                if (resolutionException.InnerException is InvalidOperationException
                    && resolutionException.InnerException.Message.Contains("Xamarin.Forms.Init"))
                {
                    // This is fine, we just skip this type because we can't make an instance of it in unit tests
                    return null;
                }

                throw;
            }
        }

        public async Task HideAndRemoveOldTopDrawer()
        {
            // Acts only when the slide view currently shows the current TopDrawerView. The
            // template is cleared after the off-screen animation delay has elapsed.
            if (this.slideViewTopDrawer.Content == this.TopDrawerView)
            {
                await this.AnimateTopDrawerOffScreen();
                this.slideViewTopDrawer.ContentTemplate = null;
            }
        }

        public async Task CurrentTopDrawerViewModelChanged()
        {
            LogHost.Default.Debug("CurrentTopDrawerViewModel " + this.PageModel.MapDrawerHandler.CurrentTopDrawerViewModel);

            if (this.PageModel.MapDrawerHandler.CurrentTopDrawerViewModel != null)
            {
                await this.ShowTopDrawer();
                // The bottom drawer is cleared, except while the top drawer is for setting a
                // feedback location, setting a waypoint location or waypoint ride feedback.
                if (!this.PageModel.MapDrawerHandler.IsTopDrawerSetFeedbackLocation &&
                    !this.PageModel.MapDrawerHandler.IsTopDrawerSetWaypointLocation &&
                    !this.PageModel.MapDrawerHandler.IsTopDrawerWaypointRideFeedback)
                {
                    this.PageModel.MapDrawerHandler.CurrentBottomDrawerViewModel = null;
                }
            }
            else
            {
                await this.HideTopDrawer();
            }
        }

        public void AddTopDrawerGrid()
        {
            // Starts with an empty drawer view, so TopDrawerView is set before any view model
            // arrives.
            this.TopDrawerView = new TopDrawerView.EmptyDrawerView(this.device);
            this.slideViewTopDrawer = new DrawerSlideView(DrawerAnimationType.Slide);

            this.pageGrid.Children.Add(this.slideViewTopDrawer, 0, 0);
        }

        private async Task ShowTopDrawer()
        {
            try
            {
                // Closes the map legend first. Each step in the chain may be null, in which case
                // nothing runs.
                this.PageModel?.MapDrawerHandler?.MapLegendDrawerViewModel?.CloseLegendCommand?.Execute(null);
                // Must run before TopDrawerView is replaced below, because it compares the slide
                // view's content against the current TopDrawerView.
                await this.HideAndRemoveOldTopDrawer();
                var viewModel = this.PageModel.MapDrawerHandler.CurrentTopDrawerViewModel;
                if (viewModel != null)
                {
                    // Becomes null when ResolveToView returns null or the resolved view is not a
                    // TopDrawerView.
                    this.TopDrawerView = ResolveToView(viewModel) as TopDrawerView;
                    // The template is set on the main thread. Its factory returns whatever
                    // TopDrawerView holds when it is invoked.
                    await this.threadHelper.InvokeOnMainThreadAsync(() =>
                        this.slideViewTopDrawer.ContentTemplate = new DataTemplate(() => this.TopDrawerView)
                    );
                    await this.AnimateTopDrawerOnScreen();
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and not rethrown, so the awaiting callers and the async void
                // event handler continue.
                this.Log().Error(exception, "ShowTopDrawer exception");
            }
        }

        private async Task HideTopDrawer()
        {
            await this.AnimateTopDrawerOffScreen();
        }

        private async Task AnimateTopDrawerOffScreen()
        {
            this.slideViewTopDrawer.IsShowing = false;
            // Waits the slide view's animation length in milliseconds, so callers resume only
            // after the slide has had time to finish.
            await Task.Delay((int)this.slideViewTopDrawer.AnimationLength);
        }

        private async Task AnimateTopDrawerOnScreen()
        {
            this.slideViewTopDrawer.IsShowing = true;
            await Task.Delay((int)this.slideViewTopDrawer.AnimationLength);
        }

        private void RidePlanningMapPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            // A press anywhere on the page while the route details panel is visible removes focus
            // from that panel's entry.
            if (args.Type == TouchActionType.Pressed && this.routeDetailsPanel.IsVisible)
            {
                this.routeDetailsPanel.UnfocusEntry();
            }
        }

        private void AddSetLocationMarkerToPageGrid()
        {
            //In Landscape orientation the marker doesn't point exactly at the position
            int offsetX = LegacyFunctions.OnPlatform(6, 7, 0);

            this.setLocationMarker = new SetLocationMarker
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TranslationY = -25 - offsetX
            };

            // Starts hidden until a SetImageAndShow message arrives.
            this.setLocationMarker.Hide();

            this.pageGrid.Children.Add(this.setLocationMarker, 0, 0);
        }

        private void SetControlPointMarkerMessageReceived(SetLocationMarkerMessage msg)
        {
            // Each message type is checked separately. A message matching none of the three types
            // is ignored.
            if (msg.MessageType == SetLocationMarkerMessageType.SetImageAndShow)
            {
                this.setLocationMarker.SetImageTextAndShow(msg.MarkerType, msg.Text, msg.OffsetY);
            }

            if (msg.MessageType == SetLocationMarkerMessageType.ChangeColor)
            {
                this.setLocationMarker.UpdateLocationMarkerColor(msg.Color);
            }

            if (msg.MessageType == SetLocationMarkerMessageType.Hide)
            {
                this.HideSetLocationMarker();
            }
        }

        private void HideSetLocationMarker()
        {
            // Guards against the marker not yet having been created.
            if (this.setLocationMarker != null)
            {
                this.setLocationMarker.Hide();
                this.setLocationMarker.ResetAnnotationImage();
            }
        }
    }
}
