/*
 * Builds and runs the map tab, a page whose first appearance loads the saved configuration,
 * creates the map view and overlays map buttons, gauges, a legend and a drawer on it. It then
 * waits for the map to be ready before restoring the saved zoom, center and heading mode. After
 * that the page reacts to the page model's property changes by swapping, showing and hiding
 * drawers and the crosshair. Orientation messages and size changes toggle the navigation bar and
 * reposition the landscape gauges. The main map controller, taken from the container in the
 * constructor, is given this page and its model, and LazyInitializeState marks when the map became
 * usable.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Xamarin.Forms;
using XLabs.Platform.Device;
using XLabs.Enums;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.Pages
{
	public class MapPage : ContentPageBase, IEnableLogger, IMessenger, MapTab.IMapPage
	{
		private readonly IDevice device;
		private readonly IDisplay display;
		/// <summary>
		/// Drawer currently hosted in gridDrawer and swapped by ShowDrawer; it stays null until the
		/// first appearance, which is why the size and orientation handlers check for null.
		/// </summary>
		private DrawerView drawerView;
		private Grid gridDrawer;
		private MapLegendDrawerView gridLegend;
		private MapView mapView;
		/// <summary>
		/// Guards the one-time build in OnAppearing, so later appearances only set MapShowing
		/// again.
		/// </summary>
		private bool firstOnAppearing = true;
		private readonly MapPageModel pageModel;
		private RelativeLayout mapPageLayout;
		private Image crossHairsImage;
		private GaugeClusterView gaugesLeft;
		private GaugeClusterView gaugesRight;
		private readonly Controllers.IMainMapController mapController;

		/// <summary>
		/// Last size passed on to LayoutGauges from OnSizeAllocated; both start at 0, so the first
		/// real allocation always gets through.
		/// </summary>
		private double lastWidth;
		private double lastHeight;

		public MapPage (IDevice device, MapPageModel pageModel)
		{
			this.device = device;
			this.display = device.Display;
			this.pageModel = pageModel;
			// Resolved from the TinyIoC container rather than passed in, then wired to this page
			// and model before anything else uses it.
			mapController = TinyIoC.TinyIoCContainer.Current.Resolve<Controllers.IMainMapController> ();
			mapController.MapPlugins = pageModel.MapPlugins;
			mapController.SetMapPage (this);
			mapController.SetMapPageModel (pageModel);
			var defaultTitle = StringResources.MapTabTitle.SkuCasing ();
			var gemTitle = StringResources.MapTabTitleGEM.SkuCasing ();
			// OnSku receives one title lambda per SKU variant and the title comes from the one it
			// picks.
			Title = SkuData.OnSku (() => defaultTitle, () => gemTitle);
			// Orientation messages are handled on the main thread because they change the
			// navigation bar and the drawer.
			MessengerExtension.SubscribeOnMainThread<OrientationChangeMessage> (this, msg => OrientationChanged (msg.IsPortrait));

			crossHairsImage = new Image { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.Crosshair.png") };

			SizeChanged += (sender, e) => {
				// Only heights above 0 and below the display's DIP height reach the drawer; for
				// example, a 580 DIP page on a 640 DIP display passes 580, while 0 or 640 is
				// ignored.
				if (Height > 0 && Height < display.DipHeight ()) {
					if(drawerView != null)
						drawerView.UpdateFullHeight(Height);
				}
			};
		}

		#region implemented abstract members of PageBase

		/// <summary>
		/// The method is async void: the caller regains control at the first await, and on the
		/// first appearance MapShowing is set only after the whole build and map wait finish.
		/// </summary>
		protected override async void OnAppearing ()
		{
			base.OnAppearing ();

			if (firstOnAppearing) {
				firstOnAppearing = false;
				// The navigation bar is shown only in portrait, matching what OrientationChanged
				// does later.
				NavigationPage.SetHasNavigationBar (this, device.IsInPortrait ());

				var config = await pageModel.ConfigRepository.Get ();
				mapView = new MapView (config){ 
					VerticalOptions = LayoutOptions.FillAndExpand, 
				};

				mapView.SetBinding<MapPageModel> (MapView.AnnotationSelectedCommandProperty, pm => pm.ShowAnnotationCommand);
				mapView.SetBinding<MapPageModel> (MapView.SingleTapCommandProperty, pm => pm.ShowFullMapCommand);
				mapView.SetBinding<MapPageModel> (MapView.LongTapCommandProperty, pm => pm.AddWaypointForAuthenticatedUser);

				mapPageLayout = new RelativeLayout ();
				mapPageLayout.Children.Add (mapView,
					Constraint.Constant (0),
					Constraint.Constant (0),
					Constraint.RelativeToParent (parent => parent.Width),
					Constraint.RelativeToParent (parent => parent.Height));

				// Invisible label anchored at the layout's bottom edge (Y = parent height) that
				// serves only as a reference point for the locate-me button's Y.
				var fakeCrosshairLabel = new Label {
					Opacity = 0,
					Text = "reference",
					BackgroundColor = Color.Blue
				};
				mapPageLayout.Children.Add (fakeCrosshairLabel,
					Constraint.Constant (0),
					Constraint.RelativeToParent (parent => parent.Height)
				);

				var locateMeButton = new MapButton ("LocateMe.png", display);
				locateMeButton.SetBinding<MapPageModel> (MapButton.CommandProperty, pm => pm.LocateUserCommand);
				// The reverse converter hides this button while ShowDrivingView is true.
				locateMeButton.SetBinding<MapPageModel> (VisualElement.IsVisibleProperty, pm => pm.ShowDrivingView, BindingMode.Default, new ReverseBooleanConverter ());

				var buddyTrackerButton = new MapButton ("IconGroup.png", display);
				buddyTrackerButton.SetBinding<MapPageModel> (MapButton.CommandProperty, pm => pm.ShowBuddyTrackCommand);
				buddyTrackerButton.SetBinding<MapPageModel> (VisualElement.IsVisibleProperty, pm => pm.ShouldShowBuddyTrack);

				var offsetDip = new Size (10, 20);
				// Sits 10 from the left and 20 above the bottom reference; for example, with a 600
				// high layout and a 48 high button, Y = 600 - 48 - 20 = 532.
				mapPageLayout.Children.Add (locateMeButton,
					Constraint.Constant (offsetDip.Width),
					Constraint.RelativeToView (fakeCrosshairLabel, (parent, sibling) => sibling.Y - locateMeButton.HeightRequest - offsetDip.Height));

				var threeDToggle = new MapButton ("ThreeDToggle.png", display);
				threeDToggle.SetBinding<MapPageModel> (MapButton.CommandProperty, pm => pm.Toggle2D3DModeCommand);
				threeDToggle.SetBinding<MapPageModel> (Image.SourceProperty, pm => pm.Toggle2D3DImage);

			    mapPageLayout.Children.AddToRightOf (threeDToggle, locateMeButton, (int)offsetDip.Width);

				var findPoiButton = new MapButton ("FindPOI.png", display);
				findPoiButton.SetBinding<MapPageModel> (MapButton.CommandProperty, pm => pm.ShowPointsOfInterestCommand);
				findPoiButton.SetBinding<MapPageModel> (VisualElement.IsVisibleProperty, pm => pm.ShowDrivingView, BindingMode.Default, new ReverseBooleanConverter ());
				// Pinned 10 from the right edge, level with the locate-me button.
				mapPageLayout.Children.Add (findPoiButton,
					Constraint.RelativeToParent (p => p.Width - offsetDip.Width - findPoiButton.WidthRequest),
					Constraint.RelativeToView (locateMeButton, (p, s) => s.Y));

				// Placed left of the find-POI button with another 10 gap; for example, with width
				// 400 and both buttons 40 wide, X = 400 - 10 - 40 - 10 - 40 = 300.
				mapPageLayout.Children.Add (buddyTrackerButton,
				                            Constraint.RelativeToParent (p => p.Width - offsetDip.Width - buddyTrackerButton.WidthRequest - offsetDip.Width - findPoiButton.WidthRequest),
				                            Constraint.RelativeToView (findPoiButton, (p, s) => s.Y)
				                            );

				var recorderButtonSize = new Size (32, 32);
				var btnRecording = new ButtonWithAnimation {
					AnimationType = ButtonAnimationType.Pulse,
					ImageSource = ImageSource.FromResource ("DalleVik.Portable.Resources.ButtonRecording.png"),
					ButtonSize = recorderButtonSize
				};
				btnRecording.BindingContext = pageModel;
				btnRecording.SetBinding<MapPageModel> (ButtonWithAnimation.ButtonTappedCommandProperty, pm => pm.NavigateToRecordingTab);
				btnRecording.SetBinding<MapPageModel> (ButtonWithAnimation.IsAnimatingProperty, pm => pm.RideRecordingService.IsRecording);
				btnRecording.SetBinding<MapPageModel> (VisualElement.IsVisibleProperty, pm => pm.RideRecordingService.IsRecording);
				// Centered horizontally over the find-POI button and 20 above it; for example,
				// with width 400, a 40 wide POI button and a 32 wide recorder, X = 400 - 10 - 40 +
				// 4 = 354.
				mapPageLayout.Children.Add (btnRecording,
					Constraint.RelativeToParent (p => p.Width - offsetDip.Width - findPoiButton.Width + (findPoiButton.Width - btnRecording.Width) / 2),
					Constraint.RelativeToView (findPoiButton, (p, s) => s.Y - offsetDip.Height - btnRecording.Height));

				gaugesLeft = new GaugeClusterView (pageModel.Gauges, display, GaugeType.Left);
				gaugesRight = new GaugeClusterView (pageModel.Gauges, display, GaugeType.Right);
				// OnSizeAllocated may have run before the gauges existed and returned early, so
				// they are laid out here once.
				LayoutGauges (Width, Height);

				// Placeholder drawer, so ShowDrawer always has a child to remove from the grid.
				drawerView = new DrawerView.EmptyDrawerView (display);
				gridDrawer = new Grid {
					Padding = new Thickness (0),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand,
					ColumnSpacing = 0,
					RowSpacing = 0,
					RowDefinitions = { new RowDefinition{ Height = new GridLength (1, GridUnitType.Star) } },
					ColumnDefinitions = { new ColumnDefinition{ Width = new GridLength (1, GridUnitType.Star) } }
				};

				gridDrawer.Children.Add (drawerView, 0, 0);

				gridLegend = new MapLegendDrawerView ();
				// Children are added map first, then legend, drawer and gauges, so each later
				// child is drawn above the earlier ones.
				var layout = new AbsoluteLayout () {
					Padding = new Thickness (0),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				AbsoluteLayout.SetLayoutFlags (mapPageLayout, Xamarin.Forms.AbsoluteLayoutFlags.All);
				// Proportional bounds (0, 0, 1, 1) make the map layout fill the whole page.
				AbsoluteLayout.SetLayoutBounds (mapPageLayout, new Rectangle (0, 0, 1, 1));
				layout.Children.Add (mapPageLayout);

				AbsoluteLayout.SetLayoutFlags (gridLegend, Xamarin.Forms.AbsoluteLayoutFlags.WidthProportional);
				// The legend and drawer span the full width at the top and take their natural
				// height.
				AbsoluteLayout.SetLayoutBounds (gridLegend, new Rectangle (0, 0, 1, AbsoluteLayout.AutoSize));
				layout.Children.Add (gridLegend);

				AbsoluteLayout.SetLayoutFlags (gridDrawer, Xamarin.Forms.AbsoluteLayoutFlags.WidthProportional);
				AbsoluteLayout.SetLayoutBounds (gridDrawer, new Rectangle (0, 0, 1, AbsoluteLayout.AutoSize));
				layout.Children.Add (gridDrawer);

				layout.Children.Add (gaugesLeft);
				layout.Children.Add (gaugesRight);

				Content = layout;
				// Subscribed only now that the layout, legend and drawer grid it uses exist.
				pageModel.PropertyChanged += PageModelPropertyChanged;
				// MapOperations is handed to the page model and used only after the map reports
				// ready.
				await mapView.MapOperations.MapReady;
				pageModel.MapOperations = mapView.MapOperations;

				mapView.MapOperations.SetZoomAndCenter (config.LastMapZoomLevel, config.LastMapCenterCoordinate);
				// ToggleHeadingMode flips the mode, so it is called once only when the saved mode
				// was course-up.
				if (config.LastCourseUpMode)
					mapView.MapOperations.ToggleHeadingMode ();
				// The map is ready: the main map controller may show items on it.
				LazyInitializeState = LazyInitializeState.Initialized;
				pageModel.LazyInitializeState = LazyInitializeState.Initialized;
			}

			pageModel.MapShowing = true;
		}

		protected override void OnDisappearing ()
		{
			// Nothing built here is torn down; the next appearance only sets MapShowing back to
			// true.
			pageModel.MapShowing = false;
		}

		#endregion

		protected override void OnSizeAllocated (double width, double height)
		{
			base.OnSizeAllocated (width, height);

			// Reallocations that differ by less than 0.1 DIP in both dimensions are ignored so the
			// gauges are not repositioned needlessly.
			if (Math.Abs (lastWidth - width) < 0.1 && Math.Abs (lastHeight - height) < 0.1)
				return;

			lastWidth = width;
			lastHeight = height;

			LayoutGauges (width, height);
		}

		LazyInitializeState lazyInitializeState;
		public LazyInitializeState LazyInitializeState {
			get => lazyInitializeState;
			set { lazyInitializeState = value; OnPropertyChanged (nameof (LazyInitializeState)); }
		}
		/// <summary>
		/// Loading counts as finished even when initialization ended with an error.
		/// </summary>
		public bool IsLoaded => lazyInitializeState == LazyInitializeState.Initialized || lazyInitializeState == LazyInitializeState.InitializedWithError;
		public int LoadPriority => 0;
		/// <summary>
		/// Nothing is loaded here; the real initialization happens in OnAppearing.
		/// </summary>
		public System.Threading.Tasks.Task<bool> InitializeAsync () => System.Threading.Tasks.Task.FromResult (true);

		#region Private Methods

		private void LayoutGauges(double width, double height)
		{
			// Null until the first appearance creates the gauges.
			if (gaugesLeft == null)
				return;

			if (device.IsInLandscape ()) {
				// Both gauges shrink to 0.8 when 289 exceeds 45% of the width, e.g. at width 600
				// (270 < 289) but not at 700 (315); nothing here restores the scale.
				if (289 > width * 0.45) {
					gaugesLeft.Scale = 0.8;
					gaugesRight.Scale = 0.8;
				}

				AbsoluteLayout.SetLayoutFlags (gaugesLeft, AbsoluteLayoutFlags.None);
				// Scale shrinks a view around its center, so these offsets shift the scaled
				// clusters back to the edges; at scale 0.8 the width offset is 289 * 1.8 / 2 =
				// 260.1, putting the left gauge at X = -28.9 and the right one at width - 260.1.
				var widthToGaugesRight = 289 * (1 + gaugesRight.Scale) / 2;
				var heightToGaugesRight = 107 * (1 + gaugesRight.Scale) / 2;
				AbsoluteLayout.SetLayoutBounds (gaugesLeft,
					new Rectangle (widthToGaugesRight - 289, height - heightToGaugesRight, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				AbsoluteLayout.SetLayoutFlags (gaugesRight, AbsoluteLayoutFlags.None);
				AbsoluteLayout.SetLayoutBounds (gaugesRight,
					new Rectangle (width - widthToGaugesRight, height - heightToGaugesRight, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				gaugesLeft.IsVisible = true;
				gaugesRight.IsVisible = true;

				// Called on every landscape layout, not just the first one.
				pageModel.Gauges.ConnectToLink ();
			} else {
				gaugesLeft.IsVisible = false;
				gaugesRight.IsVisible = false;
			}
		}

		private void OrientationChanged (bool isPortrait)
		{
			NavigationPage.SetHasNavigationBar (this, isPortrait);
			if (!isPortrait) {
				if (drawerView != null)
					drawerView.ShowMapView ();
			}
		}

		private void ShowDrawer (DrawerView newDrawerView, bool showToolbarItem = true)
		{
			// In landscape the request is dropped, so the old drawer stays in the grid even though
			// the model has changed.
			if (device.Orientation == Orientation.Landscape)
				return;			

			gridLegend.CloseLegend ();

			// The Done item is added only on iOS and only when the caller asks for it; the
			// disclaimer drawer does not.
			if (Device.OS == TargetPlatform.iOS && showToolbarItem) {
				ToolbarItems.Clear ();
				ToolbarItems.Add (CreateDoneToolbarItem ());
			}

			// The old drawer is removed before the new one is added to cell (0, 0), so the grid
			// holds one drawer at a time.
			gridDrawer.Children.Remove (drawerView);
			drawerView = newDrawerView;
			gridDrawer.Children.Add (drawerView, 0, 0);
			drawerView.ShowMapView ();

			// Slides the grid back from where HideDrawer moved it, over 200 ms.
			gridDrawer.TranslateTo (0, 0, 200, Easing.CubicOut);
		}

		private void HideDrawer ()
		{
			if (Device.OS == TargetPlatform.iOS) {
				ToolbarItems.Clear ();
			}

			// Moves the drawer up by its own height or the page height, whichever is larger, so it
			// ends fully off screen; for example, a 300 drawer on a 580 page moves by -580.
			var finishedTranslation = -Math.Max (drawerView.GetHeight (), Height);
			gridDrawer.TranslateTo (0, finishedTranslation, 200, Easing.CubicIn);
		}

		private void ChangeCrosshair (bool showCrosshair)
		{
			if (showCrosshair) {
				// A fixed 64 by 64 image offset by half its size (32) so its center sits at the
				// layout's center.
				mapPageLayout.Children.Add (crossHairsImage,
					Constraint.RelativeToParent (parent => parent.Width * 0.5 - 32),
					Constraint.RelativeToParent (parent => parent.Height * 0.5 - 32),
					Constraint.Constant (64),
					Constraint.Constant (64));
			} else {
				mapPageLayout.Children.Remove (crossHairsImage);
			}
		}

		private void PageModelPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentDrawerViewModel") {
				// Any drawer change removes the crosshair first.
				ChangeCrosshair (false);
				if (pageModel.CurrentDrawerViewModel == null) {
					HideDrawer ();
				} else if (pageModel.CurrentDrawerViewModel.GetType () == typeof(DisclaimerDrawerViewModel)) {
					var disclaimerView = pageModel.CurrentDrawerViewModel.ResolveToView () as DrawerView;
					ShowDrawer (disclaimerView, false);
				} else {
					var drawerView = pageModel.CurrentDrawerViewModel.ResolveToView () as DrawerView;
					ShowDrawer (drawerView);
				}
			}

			if (e.PropertyName == "ShowCrosshair") {
				ChangeCrosshair (pageModel.ShowCrosshair);

				if (drawerView != null)
					drawerView.ShowMapView ();
			}
		}

		private ToolbarItem CreateDoneToolbarItem ()
		{
			var doneItem = new ToolbarItem ();
			doneItem.Text = "Done";
			doneItem.Priority = 1;
			// On click, IsClosing is set on whatever drawer model is current at that moment,
			// alongside the bound DoneCommand.
			doneItem.Clicked += (sender, e) => {
				pageModel.CurrentDrawerViewModel.IsClosing = true;
                HideDrawer ();
			};
			// The binding context is the drawer model that was current when the item was created.
			doneItem.BindingContext = pageModel.CurrentDrawerViewModel;
			doneItem.SetBinding<ViewModelBase> (ToolbarItem.CommandProperty, vm => vm.DoneCommand);
			return doneItem;
		}
		#endregion
		#region Nested types

		/// <summary>
		/// Image that acts as a button: a single tap runs Command with the button itself as the
		/// parameter, then plays a short fade.
		/// </summary>
		private class MapButton : Image
		{
			public static BindableProperty CommandProperty {
				get { return commandProperty; }
			}

			public CommandEx Command {
				get { return (CommandEx)GetValue (CommandProperty); }
				set { 
					// Setting the same command again is skipped, so no change notification is
					// raised.
					if (Command == value)
						return;
					SetValue (CommandProperty, value);
					OnPropertyChanged (nameof(Command));
				}
			}

			public MapButton (string imageFile, IDisplay display)
			{
				Source = ImageSource.FromResource ("DalleVik.Portable.Resources." + imageFile);
				// Sized from the display width: 0.085 on Android and 0.1 on the other platforms,
				// e.g. 30.6 on a 360 DIP wide Android display.
				HeightRequest = Device.OnPlatform (0.1, 0.085, 0.1) * display.DipWidth ();
				WidthRequest = Device.OnPlatform (0.1, 0.085, 0.1) * display.DipWidth ();
				BackgroundColor = Color.Transparent;

				var tgr = new TapGestureRecognizer ();
				tgr.NumberOfTapsRequired = 1;
				tgr.Tapped += (s, e) => {
					Command.Execute (this);
					AnimateButton ();
				};
				GestureRecognizers.Add (tgr);
			}

			private void AnimateButton ()
			{
				// Fades to half opacity over 100 ms, then back to full over 150 ms, on the main
				// thread.
				Device.BeginInvokeOnMainThread (async () => {
					await this.FadeTo (0.5, 100);
					await this.FadeTo (1, 150);
				});
			}

			private static BindableProperty commandProperty = BindableProperty.Create<ButtonWithTextAndIcon, CommandEx> (p => p.ButtonTappedCommand, null, BindingMode.OneWay);

		}

		#endregion
	}
}
