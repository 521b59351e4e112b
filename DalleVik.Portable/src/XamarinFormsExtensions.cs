/*
 * Page infrastructure that lets page models show popups and anchored overlays, plus a guest-mode
 * page and a service that classifies B1 display types. A page model raises DisplayOverlayEvent;
 * PageBase looks up the target view registered under a style id, positions the overlay view in its
 * AbsoluteLayout, and writes TargetOffsetX and IsAboveTarget back into the overlay's view model.
 * PageBase then hands that view model a CloseDelegate, so calling Close removes the overlay again.
 * EnableOverlays must run before any overlay is shown, because the container and underlay exist
 * only after it. The display type service maps display type strings and VINs to speed ranges,
 * flags and helmet behaviour text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace DalleVik.Portable
{
    /// <summary>
    /// Base for view models of overlays that PageBase positions; the page fills in placement data
    /// and the close callback when the overlay is shown.
    /// </summary>
    public abstract class ViewModelOverlayBase : ViewModelBase
    {
        private Action<PageBase.DisplayOverlayEventArgs> hel;
        private double hem;
        private bool hen;

        /// <summary>
        /// Set by PageBase.ShowOverlay to its CloseOverlay method and cleared again once the
        /// overlay has been removed, so it is non-null only while an overlay is on screen.
        /// </summary>
        public Action<PageBase.DisplayOverlayEventArgs> CloseDelegate
        {
            get => hel;
            set
            {
                if (Equals(CloseDelegate, value)) return;
                hel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Horizontal position of the target view's centre, measured from the overlay's left edge,
        /// or the caller's OffsetX when no target view was found.
        /// </summary>
        public virtual double TargetOffsetX
        {
            get => hem;
            set
            {
                if (hem == value) return;
                hem = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True when the overlay was placed above its target because the target sits in the lower
        /// half of the page.
        /// </summary>
        public bool IsAboveTarget
        {
            get => hen;
            set
            {
                if (hen == value) return;
                hen = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing when no overlay is showing. Otherwise the page removes every container
        /// child bound to this view model. Any exception from the callback is swallowed, after
        /// breaking into an attached debugger.
        /// </summary>
        public void Close()
        {
            if (CloseDelegate != null)
            {
                try
                {
                    CloseDelegate?.Invoke(new PageBase.DisplayOverlayEventArgs()
                    {
                        ViewModel = this,
                    });
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                }
            }
        }
    }

    /// <summary>
    /// Content page that routes its page model's popup and overlay requests and keeps a registry of
    /// views that overlays can point at.
    /// </summary>
    public class PageBase : ContentPage, IEnableLogger, INavigablePage, IPageWithLogo
    {
        public static readonly BindableProperty ShowLogoProperty = BindableProperty.Create(nameof(ShowLogo), typeof(bool), typeof(PageBase), false, BindingMode.OneWay);

        public event EventHandler PageAppearing;

        /// <summary>
        /// The container and underlay are created only by EnableOverlays and stay null until then.
        /// </summary>
        private AbsoluteLayout pageContainer;
        private ContentView contentUnderlay;
        /// <summary>
        /// Maps style ids to views registered with StoreReferenceToView so that ShowOverlay can
        /// find overlay targets.
        /// </summary>
        private Dictionary<string, View> viewDictionary;
        private PageModelBase pageModel;
        /// <summary>
        /// Guards SendPageAppearing so it fires at most once between an appearance and the next
        /// disappearance.
        /// </summary>
        private bool hasPageAppeared;

        private IPopupLauncher hes;

        /// <summary>
        /// Subscribing makes the page model hold references to this page; CleanUp detaches them
        /// again.
        /// </summary>
        protected PageBase(PageModelBase pageModel)
        {
            viewDictionary = new Dictionary<string, View>();
            this.pageModel = pageModel;
            this.pageModel.DisplayPopupEvent += PageModelBase_DisplayPopupEvent;
            this.pageModel.DisplayOverlayEvent += PageModelBase_DisplayOverlayEvent;
            DiagnosticsLogger.Create(this);
            Behaviors.Add(new PageLifeCycleAwareBehavior());
        }

        /// <summary>
        /// This constructor wires no page model events and leaves viewDictionary unset, so the view
        /// registry can only be used on pages built with a page model.
        /// </summary>
        protected PageBase()
        {
            DiagnosticsLogger.Create(this);
            Behaviors.Add(new PageLifeCycleAwareBehavior());
        }

        ~PageBase()
        {
            DiagnosticsLogger.Finalize(this);
        }

        public IPopupLauncher PopupLauncher
        {
            get => hes;
            set
            {
                if (Equals(PopupLauncher, value)) return;
                hes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads and writes the underlay created by EnableOverlays, so it may only be used after
        /// that call.
        /// </summary>
        public View ContentUnderlay
        {
            get { return contentUnderlay.Content; }
            set
            {
                if (Equals(ContentUnderlay, value)) return;
                contentUnderlay.Content = value;
                OnPropertyChanged();
            }
        }

        public bool ShowLogo
        {
            get { return (bool)GetValue(ShowLogoProperty); }
            set
            {
                if (ShowLogo == value) return;
                SetValue(ShowLogoProperty, value);
                OnPropertyChanged();
            }
        }

        event EventHandler INavigablePage.Disappearing
        {
            add { base.Disappearing += value; }
            remove { base.Disappearing -= value; }
        }

        object INavigablePage.BindingContext
        {
            get { return base.BindingContext; }
            set { base.BindingContext = value; }
        }

        /// <summary>
        /// Unsubscribes from the page model and drops it. A second call finds pageModel null and
        /// only clears PopupLauncher again.
        /// </summary>
        public virtual void CleanUp()
        {
            if (pageModel != null)
            {
                pageModel.DisplayPopupEvent -= PageModelBase_DisplayPopupEvent;
                pageModel.DisplayOverlayEvent -= PageModelBase_DisplayOverlayEvent;
                pageModel = null;
            }
            PopupLauncher = null;
        }

        /// <summary>
        /// OnAppearing calls this only on Android; on other platforms it runs only when other code
        /// calls it. OnDisappearing resets the flag, so the next appearance fires again.
        /// </summary>
        public void SendPageAppearing()
        {
            if (hasPageAppeared) return;
            hasPageAppeared = true;
            OnPageAppearing();
            PageAppearing?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            hasPageAppeared = false;
        }

        protected async Task NavigateToExternalUriAsync(string uri)
        {
            if (!uri.StartsWith("http://", StringComparison.InvariantCulture)
                && !uri.StartsWith("https://", StringComparison.InvariantCulture)
                && !uri.StartsWith("tel", StringComparison.InvariantCulture)
                && !uri.StartsWith("geo", StringComparison.InvariantCulture))
            {
                uri = "http://" + uri;
            }

            try
            {
                // Also catches "https" and any other text beginning with "http".
                if (uri.StartsWith("http"))
                {
                    await Xamarin.Essentials.Browser.OpenAsync(uri, Xamarin.Essentials.BrowserLaunchMode.External);
                    return;
                }

                if (await Xamarin.Essentials.Launcher.CanOpenAsync(uri))
                {
                    await Xamarin.Essentials.Launcher.OpenAsync(uri);
                }
            }
            catch
            {
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Records the page model type name by convention, for example "GuestPage" gives
            // "GuestPageModel".
            PageModelBase.SetCurrentPageModelType(GetType().Name + "Model");
            if (Device.RuntimePlatform == Device.Android)
            {
                SendPageAppearing();
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same style id is registered twice.
        /// </summary>
        protected void StoreReferenceToView(string styleId, View view)
        {
            viewDictionary.Add(styleId, view);
        }

        /// <summary>
        /// Returns null for a null or unregistered style id; ShowOverlay then falls back to
        /// proportional placement.
        /// </summary>
        protected View GetReferenceToView(string styleId)
        {
            if (styleId != null && viewDictionary.ContainsKey(styleId))
            {
                return viewDictionary[styleId];
            }
            return null;
        }

        /// <summary>
        /// Replaces Content with an AbsoluteLayout whose first child, the underlay, fills the whole
        /// page (size 1×1, proportional). The page's real content must then be set through
        /// ContentUnderlay so that overlays added later stack on top of it.
        /// </summary>
        protected void EnableOverlays()
        {
            contentUnderlay = new ContentView();
            pageContainer = new AbsoluteLayout();
            pageContainer.Children.Add(contentUnderlay, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);
            Content = pageContainer;
        }

        protected virtual void OnPageAppearing()
        {
        }

        /// <summary>
        /// Navigation is handed to the navigation service before the default back handling result
        /// is returned.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            AppIoC.Resolve<INavigationService>().GoBack(null, true);
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Requests are dropped when no launcher is set. Otherwise the popup's Parent is set to
        /// this page before it is handed over.
        /// </summary>
        private void PageModelBase_DisplayPopupEvent(object sender, DisplayPopupRequestedEventArgs e)
        {
            if (PopupLauncher != null)
            {
                e.PageToDisplay.Parent = this;
                PopupLauncher.ShowPopup(e);
            }
        }

        private void PageModelBase_DisplayOverlayEvent(object sender, DisplayOverlayEventArgs e)
        {
            ShowOverlay(e);
        }

        /// <summary>
        /// With a target view, x is clamped so the overlay's right edge stays inside the page.
        /// Example: page width 400, overlay width 200, target X 300 and width 40 give x = min(300,
        /// 200) = 200 and TargetOffsetX = 300 − 200 + 20 = 120. A target whose Y is below half the
        /// page height gets the overlay above it, y = targetY − overlay height; otherwise y =
        /// targetY + target height. Note that the half-height test uses Y without TranslationY.
        /// </summary>
        private void ShowOverlay(DisplayOverlayEventArgs args)
        {
            var halfHeight = Height / 2;
            var view = GetReferenceToView(args.TargetViewStyleId);
            if (view != null)
            {
                var x = 0.0;
                var y = 0.0;
                pageContainer.Children.Add(args.View, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                x = Math.Min(view.X + view.TranslationX, Width - args.View.Width);
                args.ViewModel.TargetOffsetX = view.X + view.TranslationX - x + view.Width / 2.0;

                y = view.Y + view.TranslationY;
                if (view.Y > halfHeight)
                {
                    y -= args.View.Height;
                    args.ViewModel.IsAboveTarget = true;
                }
                else
                {
                    y += view.Height;
                    args.ViewModel.IsAboveTarget = false;
                }

                AbsoluteLayout.SetLayoutBounds(args.View, new Rectangle(x, y, args.View.Width, args.View.Height));
            }
            else
            {
                // Without a target, the overlay is placed at the proportional X/Y given in the
                // args. IsAboveTarget is only ever set to true here, so an earlier true value on a
                // reused view model stays.
                args.ViewModel.TargetOffsetX = args.OffsetX;

                pageContainer.Children.Add(args.View, new Rectangle(args.ProportionateXValue, args.ProportionateYValue, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                if (args.View.Y > halfHeight)
                {
                    args.ViewModel.IsAboveTarget = true;
                }
            }

            // Assigned last, after placement, so Close works only once the overlay is in the
            // container.
            args.ViewModel.CloseDelegate = CloseOverlay;
        }

        /// <summary>
        /// Removes by BindingContext identity, so every child bound to the same view model goes at
        /// once. ToList copies the matches first so that removing does not change the collection
        /// while it is being enumerated. Clearing the delegate makes later Close calls do nothing.
        /// </summary>
        private void CloseOverlay(DisplayOverlayEventArgs args)
        {
            foreach (var view in pageContainer.Children.Where(x => ReferenceEquals(x.BindingContext, args.ViewModel)).ToList())
            {
                pageContainer.Children.Remove(view);
            }
            args.ViewModel.CloseDelegate = null;
        }

        public sealed class DisplayPopupRequestedEventArgs : EventArgs
        {
            public DisplayPopupRequestedEventArgs(Xamarin.Forms.Page popupPage)
            {
                PageToDisplay = popupPage;
            }

            /// <summary>
            /// Defaults to five seconds.
            /// </summary>
            public TimeSpan Timeout { get; set; } = TimeSpan.FromMilliseconds(5000);

            public Task DisplayingPageTask { get; set; }

            public Xamarin.Forms.Page PageToDisplay { get; }
        }

        /// <summary>
        /// When TargetViewStyleId matches a registered view, the proportional values and OffsetX
        /// are ignored.
        /// </summary>
        public sealed class DisplayOverlayEventArgs : EventArgs
        {
            public View View { get; set; }

            public ViewModelOverlayBase ViewModel { get; set; }

            public string TargetViewStyleId { get; set; }

            public double ProportionateXValue { get; set; }

            public double ProportionateYValue { get; set; }

            public double OffsetX { get; set; }
        }
    }

    /// <summary>
    /// Popup page that forwards its page model's close requests and fills itself with a dimming
    /// layer.
    /// </summary>
    public class PopupPageBase : PageBase
    {
        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event EventHandler ClosePopupRequested = (s, e) => { };
        private DeviceInformationServiceBase deviceInformationService;

        private StackLayout hez;

        public PopupPageBase(PopupPageModelBase pageModel, DeviceInformationServiceBase deviceInformationService)
        {
            this.deviceInformationService = deviceInformationService;
            // The lambda keeps the page model subscribed to this page, and nothing here removes
            // the subscription.
            pageModel.ClosePopupEvent += (sender, e) => { ClosePopupRequested(sender, e); };
        }

        public StackLayout Overlay
        {
            get => hez;
            set
            {
                if (Equals(Overlay, value)) return;
                hez = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds a fresh semi-transparent layer as the whole content on every appearance. Because
        /// base.OnAppearing is not called, PageBase does not record the page model type and does
        /// not raise SendPageAppearing for popups.
        /// </summary>
        protected override void OnAppearing()
        {
            Overlay = new StackLayout
            {
                BackgroundColor = ColorPalette.SemiTransparentBlack50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Content = Overlay;
        }

        /// <summary>
        /// On Android the page is laid out at full display size, with scaled width and height
        /// swapped in landscape. For example, 360×640 becomes 640×360.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Device.RuntimePlatform == Device.Android)
            {
                var displayWidth = deviceInformationService.ScaledWidth();
                var displayHeight = deviceInformationService.ScaledHeight();

                if (deviceInformationService.IsDeviceLandscape)
                {
                    displayWidth = deviceInformationService.ScaledHeight();
                    displayHeight = deviceInformationService.ScaledWidth();
                }

                Layout(new Rectangle(0, 0, displayWidth, displayHeight));
            }
        }
    }

    /// <summary>
    /// Page shown in guest mode; its content and toolbar depend on the page model's page type and
    /// modality.
    /// </summary>
    public class GuestPage : PageBase
    {
        private DeviceInformationServiceBase display;

        private IFeatureService featureService;

        private GuestPageModel pageModel;

        public GuestPage(DeviceInformationServiceBase display, IFeatureService featureService, GuestPageModel pageModel)
        {
            // Keeps content clear of iOS notches and home indicators.
            On<iOS>().SetUseSafeArea(true);

            this.display = display;
            this.featureService = featureService;
            this.pageModel = pageModel;

            AddToolbarItems();

            // Profile pages get the gray view built with the feature service; every other page
            // type gets the plain guest view.
            if (this.pageModel.PageType == GuestPageType.Profile)
            {
                Content = CreateGuestModeGrayView();
            }
            else
            {
                Content = new GuestModeView();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The screen name is the page type followed by " Guest Page", for example "Profile
            // Guest Page".
            App.Localytics.TagScreen(pageModel.PageType + " Guest Page");

            // Runs again on each appearance; the ToolbarItems.Count checks keep items from being
            // added twice.
            AddToolbarItems();

            pageModel.IsShowing = true;
            pageModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            pageModel.IsShowing = false;
            pageModel.OnDisappearing();
        }

        /// <summary>
        /// Modal pages get both Cancel and Done, bound to the same BackOrDoneCommand. Non-modal
        /// Profile pages get only Cancel. A modal Profile page keeps its two items, because the
        /// second check sees a count of 2.
        /// </summary>
        private void AddToolbarItems()
        {
            if (pageModel.IsModal && ToolbarItems.Count == 0)
            {
                var cancelToolbarItem = new CancelToolbarItem();
                cancelToolbarItem.SetBinding(MenuItem.CommandProperty, "BackOrDoneCommand");

                ToolbarItems.Add(cancelToolbarItem);

                var doneToolbarItem = new DoneToolbarItem();
                doneToolbarItem.SetBinding(MenuItem.CommandProperty, "BackOrDoneCommand");

                ToolbarItems.Add(doneToolbarItem);
            }

            if (pageModel.PageType == GuestPageType.Profile && ToolbarItems.Count == 0)
            {
                var cancelToolbarItem = new CancelToolbarItem();
                cancelToolbarItem.SetBinding(MenuItem.CommandProperty, "BackOrDoneCommand");

                ToolbarItems.Add(cancelToolbarItem);
            }
        }

        private GuestModeGrayView CreateGuestModeGrayView()
        {
            return new GuestModeGrayView(featureService);
        }
    }

    /// <summary>
    /// Classifies B1 display type strings and supplies per-type speed limits and helmet behaviour
    /// text.
    /// </summary>
    public class B1DisplayTypeService : IB1DisplayTypeService
    {
        /// <summary>
        /// All comparisons below are exact, case-sensitive string equality against these three ids.
        /// </summary>
        public static readonly string DisplayTypeFullsizeB1 = "PII-B1-FullSize";
        public static readonly string DisplayTypeRanger150B1 = "PII-B1-ORV";
        public static readonly string DisplayTypeRZR200B1 = "PII-B1-YOUTH-RZR";

        private static readonly int FullsizeMinimumSpeed = 10;
        private static readonly int FullsizeMaximumSpeed = 54;
        private static readonly int Ranger150MinimumSpeed = 10;
        private static readonly int Ranger150MaximumSpeed = 29;
        private static readonly int RZR200MinimumSpeed = 5;
        private static readonly int RZR200MaximumSpeed = 29;

        public int YouthB1SpeedInterval => 1;

        public int FullsizeB1SpeedInterval => 2;

        /// <summary>
        /// Built on first access of DisplayTypeSpeedRangesInMph and reused afterwards.
        /// </summary>
        private Dictionary<string, (Speed minimum, Speed maximum)> displayTypeSpeedRangesInMph;

        private string GetHelmentBehaviorLimitSpeedText(Vehicle vehicle)
        {
            return vehicle.DisplayType == DisplayTypeRanger150B1 ? StringResources.HelmetBehaviorLimitSpeedRanger150 : StringResources.HelmetBehaviorLimitSpeedRZR200;
        }

        public Dictionary<string, (Speed minimum, Speed maximum)> DisplayTypeSpeedRangesInMph => displayTypeSpeedRangesInMph ?? (displayTypeSpeedRangesInMph = new Dictionary<string, (Speed minimum, Speed maximum)>
        {
            { DisplayTypeFullsizeB1, (Speed.InMilesPerHour(FullsizeMinimumSpeed), Speed.InMilesPerHour(FullsizeMaximumSpeed)) },
            { DisplayTypeRanger150B1, (Speed.InMilesPerHour(Ranger150MinimumSpeed), Speed.InMilesPerHour(Ranger150MaximumSpeed)) },
            { DisplayTypeRZR200B1, (Speed.InMilesPerHour(RZR200MinimumSpeed), Speed.InMilesPerHour(RZR200MaximumSpeed)) }
        });

        /// <summary>
        /// Blank or unknown types fall back to the Ranger150 range of 10–29 mph. For example,
        /// "PII-B1-FullSize" yields 10–54 mph.
        /// </summary>
        public (Speed minimum, Speed maximum) MaxSpeedRangeForDisplayType(string displayType)
        {
            if (!string.IsNullOrWhiteSpace(displayType))
            {
                if (DisplayTypeSpeedRangesInMph.TryGetValue(displayType, out var speedRangeInMph))
                {
                    return speedRangeInMph;
                }
            }

            return (Speed.InMilesPerHour(Ranger150MinimumSpeed), Speed.InMilesPerHour(Ranger150MaximumSpeed));
        }

        public bool IsFullsizeB1DisplayType(string displayType)
        {
            return !string.IsNullOrWhiteSpace(displayType) && displayType == DisplayTypeFullsizeB1;
        }

        public bool IsYouthB1DisplayType(string displayType)
        {
            if (!string.IsNullOrWhiteSpace(displayType))
            {
                return displayType == DisplayTypeRanger150B1 || displayType == DisplayTypeRZR200B1;
            }

            return false;
        }

        public bool VehicleHasB1GaugeDisplayType(Vehicle vehicle)
        {
            // A null vehicle or null DisplayType yields false.
            return vehicle?.DisplayType == DisplayTypeRanger150B1 || vehicle?.DisplayType == DisplayTypeRZR200B1 || vehicle?.DisplayType == DisplayTypeFullsizeB1;
        }

        /// <summary>
        /// A blank VIN gives an empty string. A VIN starting "L6K" whose characters at index 3–4
        /// are "HC" maps to RZR200, and any other "L6K" VIN maps to Ranger150. Every other
        /// non-blank VIN maps to full-size. An "L6K" VIN shorter than five characters makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public string GetBLEEnabledB1DisplayTypeFromVIN(string vin)
        {
            if (!string.IsNullOrWhiteSpace(vin))
            {
                if (vin.StartsWith("L6K"))
                {
                    if (vin.Substring(3, 2) == "HC")
                    {
                        return DisplayTypeRZR200B1;
                    }
                    else
                    {
                        return DisplayTypeRanger150B1;
                    }

                }
                else
                {
                    return DisplayTypeFullsizeB1;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the two youth display types report start lockout; full-size and unknown types
        /// report false.
        /// </summary>
        public bool IsStartLockoutEnabledForVehicle(Vehicle vehicle)
        {
            if (!string.IsNullOrWhiteSpace(vehicle?.DisplayType))
            {
                return vehicle?.DisplayType == DisplayTypeRanger150B1 || vehicle?.DisplayType == DisplayTypeRZR200B1;
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string for a null vehicle, for missing integration properties, or for
        /// any behaviour other than the three handled. Limit-speed text is the Ranger150 variant
        /// for Ranger150 vehicles and the RZR200 variant for every other vehicle, full-size
        /// included.
        /// </summary>
        public string GetHelmetDetectionBehaviorTextForVehicle(Vehicle vehicle)
        {
            if (vehicle != null)
            {
                if (vehicle.VehicleIntegrationProperties?.HelmetDetectionBehavior == HelmetBehaviorsEnum.NoStart)
                {
                    return StringResources.HelmetBehaviorNoStart;
                }

                if (vehicle.VehicleIntegrationProperties?.HelmetDetectionBehavior == HelmetBehaviorsEnum.LimitSpeed)
                {
                    return GetHelmentBehaviorLimitSpeedText(vehicle);
                }

                if (vehicle.VehicleIntegrationProperties?.HelmetDetectionBehavior == HelmetBehaviorsEnum.WarningOnly)
                {
                    return StringResources.HelmetBehaviorWarningOnly;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same limit-speed text choice as above, without checking the vehicle's helmet behaviour;
        /// a null vehicle gives an empty string.
        /// </summary>
        public string GetHelmentBehaviorLimitSpeedTextForVehicle(Vehicle vehicle)
        {
            if (vehicle != null)
            {
                return GetHelmentBehaviorLimitSpeedText(vehicle);
            }
            return string.Empty;
        }
    }
}
