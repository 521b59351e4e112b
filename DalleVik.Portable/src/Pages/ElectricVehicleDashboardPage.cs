/*
 * Builds an electric-vehicle dashboard screen in code and keeps it in step with an
 * ElectricVehicleDashboardPageModel. Every OnAppearing sizes the controls from the page Height in
 * InitializeVariables. It then creates the images and the top, middle and bottom rows, stacks them
 * into the page content, applies visibility for the current mode and binds the labels to the
 * model. A PropertyChanged handler, attached only once, copies charge, efficiency and range into
 * fields and animates the battery fill and the efficiency slider on the main thread. The charging
 * and driving modes share one layout: DisplayCurrentPage shows or hides overlapping controls in
 * the same grid cells and swaps a background image, and a double tap flips between the modes.
 */
using System;
using Xamarin.Forms;
using System.Linq.Expressions;
using DalleVik.Portable.Models;
using Splat;
using DalleVik.Portable.Services;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	/// <summary>
	/// The control fields are reassigned on every OnAppearing, so they refer to the latest build.
	/// The numeric fields chargeRaw, efficiencyPct and rangeRaw survive rebuilds and seed the new
	/// labels. The page model is kept from construction and feeds both the bindings and
	/// RefreshDisplay.
	/// </summary>
	public class ElectricVehicleDashboardPage : ContentPageBase, Splat.IEnableLogger, IMessenger
    {
		/// <summary>
		/// These are the values taken by currentPage and displayedPage. ToggleCurrentPage and
		/// RefreshDisplay only ever produce 0 and 1, and RefreshDisplay writes them as the literals
		/// 0 and 1, so changing these constants means changing that code too.
		/// </summary>
		private const int ChargingPage = 0;
		private const int DrivingPage = 1;
        private const int NotCompatiblePage = 2;
        private const int NotConnectedPage = 3;

        /// <summary>
        /// Added to the page Height before the result is compared with the three screen-height
        /// thresholds below; InitializeVariables picks the size tier S, M, L or XL from that sum.
        /// </summary>
        private const float ContentPageHeightDelta = 113.0f;
        private const float Iphone4Height = 480.0f;
        private const float Iphone5Height = 568.0f;
        private const float Iphone6Height = 667.0f;

		/// <summary>
		/// currentPage is the mode the controls should show. displayedPage is the mode whose
		/// background image was last applied, so DisplayCurrentPage reloads the background only
		/// when the two differ.
		/// </summary>
		private int currentPage;
        private int displayedPage;

        /// <summary>
        /// deviceSize holds the tier label "S", "M", "L" or "XL" set by InitializeVariables and
        /// read by CreateImages to choose a resource set. firstAppearance guards the one-time
        /// PropertyChanged subscription.
        /// </summary>
        private string deviceSize;
        private bool firstAppearance;

		/// <summary>
		/// Root of each build: it holds the top, middle and bottom rows in that order and becomes
		/// Content.
		/// </summary>
		Xamarin.Forms.StackLayout pageStack;

        Xamarin.Forms.Grid pageRowBottom;
        Xamarin.Forms.Grid pageRowMiddle;
        Xamarin.Forms.Grid pageRowTop;

        /// <summary>
        /// Both grids sit in the same cell of pageRowBottom, and DisplayCurrentPage decides which
        /// is visible.
        /// </summary>
        Xamarin.Forms.Grid savingsGrid;
        Xamarin.Forms.Grid sliderGrid;

        /// <summary>
        /// Battery fill bar drawn over a white box inside the outline; its HeightRequest is the
        /// charge level. It also marks a successful build, because it is set to null when
        /// OnAppearing throws.
        /// </summary>
        Xamarin.Forms.BoxView greenBox;

        Xamarin.Forms.Image imgArrow;
        Xamarin.Forms.Image imgBatteryOutline;
        Xamarin.Forms.Image imgBatteryTop;
        /// <summary>
        /// Each On/Off pair occupies the same grid cell, and DisplayCurrentPage shows exactly one
        /// image of each pair for the active mode.
        /// </summary>
        Xamarin.Forms.Image imgBtnChargingOff;
        Xamarin.Forms.Image imgBtnChargingOn;
        Xamarin.Forms.Image imgBtnDrivingOff;
        Xamarin.Forms.Image imgBtnDrivingOn;
        Xamarin.Forms.Image imgSavingsBg;
        Xamarin.Forms.Image imgSlider;
        Xamarin.Forms.Image imgSliderBg;

        Xamarin.Forms.Label labelChargeUnit;
        Xamarin.Forms.Label labelChargeValue;
        Xamarin.Forms.Label labelChargeComplete;

        Xamarin.Forms.Label labelRangeUnitMax;
        Xamarin.Forms.Label labelRangeUnitMin;
        Xamarin.Forms.Label labelRangeValueMax;
        Xamarin.Forms.Label labelRangeValueMin;

        Xamarin.Forms.Label labelOutputDescription;
        Xamarin.Forms.Label labelOutputUnit;
        Xamarin.Forms.Label labelOutputValue;

		Xamarin.Forms.Label labelRangeUnit;
		Xamarin.Forms.Label labelRangeValue;

		Xamarin.Forms.Label labelSavingsCentsPerMileDescription;
		Xamarin.Forms.Label labelSavingsCentsPerMileUnit;
		Xamarin.Forms.Label labelSavingsCentsPerMileValue;

		Xamarin.Forms.Label labelSavingsVersusGasUnit;
		Xamarin.Forms.Label labelSavingsVersusGasValue;

		Xamarin.Forms.Label labelSavingsWattHoursPerMileUnit;
		Xamarin.Forms.Label labelSavingsWattHoursPerMileValue;

		Xamarin.Forms.Label labelTimeRemainingDescription;
		Xamarin.Forms.Label labelTimeRemainingValue;

		/// <summary>
		/// Last values copied from the page model by RefreshDisplay. They outlive rebuilds, so a
		/// new build starts the charge and range labels from them. PositionSliderArrow maps an
		/// efficiencyPct of 0 to the left end of the slider and 1 to the right end.
		/// </summary>
		int chargeRaw = 0;
		float efficiencyPct = 0f;
		int rangeRaw = 0;

        /// <summary>
        /// Layout sizes in device-independent units, all derived from Height in InitializeVariables
        /// and consumed by the Create methods, so they must be computed before any of those run.
        /// </summary>
        double batteryHeight;
        double batteryWidth;
        double batteryTopHeight;
        double cordAndVehicleButtonHeight;
        double cordAndVehicleButtonWidth;
        double imgSliderHeight;
        double imgSliderWidth;
        double pagePaddingTop;
        double pageRowBottomHeight;
        double pageRowMiddleHeight;
        double pageRowTopHeight;

        /// <summary>
        /// Label colours: blue for values and units, black for descriptions, grey for the savings
        /// captions.
        /// </summary>
        Color fontBlue = ColorPalette.PrimaryAppColor;
        Color fontGrey = ColorPalette.LightGray;
        Color fontBlack = ColorPalette.Black;

        /// <summary>
        /// Font sizes and families are reset by InitializeVariables on each build, and the same
        /// values serve every size tier.
        /// </summary>
        int fontSizeValueLarge;
        int fontSizeValueMedium;
        int fontSizeValueSmall;
        int fontSizeUnitLarge;
        int fontSizeUnitMedium;
        int fontSizeUnitSmall;
        int fontSizeDescriptionLarge;
        int fontSizeDescriptionSmall;
        string fontLight;
        string fontLightItalic;

        private ToolbarItem detailsButton;

        private ElectricVehicleDashboardPageModel pageModel;

        /// <summary>
        /// Sets up only the title, the background plates, the Details toolbar item and the model
        /// reference. The visible content waits for OnAppearing, because every layout size there is
        /// computed from Height.
        /// </summary>
        public ElectricVehicleDashboardPage(ElectricVehicleDashboardPageModel pageModel)
        {
            Title = StringResources.BatteryTabTitle.SkuCasing ();

			// DisplayCurrentPage later swaps the Source of index 1 of these plates between the
			// funnel and ellipse images.
			BackgroundPlates = DalleVik.Portable.Background.GetEVDashboardPlates();

			firstAppearance = true;
			this.pageModel = pageModel;
            detailsButton = new ToolbarItem {
                Text = "Details",
                Priority = 1
            };
			// The binding resolves against the page's BindingContext, so the command comes from
			// whatever object is set there.
			detailsButton.SetBinding<ElectricVehicleDashboardPageModel> (MenuItem.CommandProperty, vm => vm.DashboardDetailsCommand);
			ToolbarItems.Add (detailsButton);
			// Starting displayedPage at DrivingPage means the first DisplayCurrentPage in driving
			// mode leaves the initial background untouched; only a switch to charging replaces it.
			displayedPage = DrivingPage;
        }

        /// <summary>
        /// Rebuilds the whole layout on every appearance and replaces Content. The order of steps
        /// matters: sizes come first, then the images the rows use, then the rows themselves.
        /// Visibility, bindings and unit texts follow, and all of them need the labels to exist.
        /// </summary>
        protected override void OnAppearing ()
		{
			base.OnAppearing ();

			try
			{
				// This call also resets currentPage to DrivingPage, so each appearance starts in
				// driving mode until the model's next PropertyChanged lets RefreshDisplay restore
				// the model's mode.
				InitializeVariables();
				pageStack = new StackLayout
				{
					BackgroundColor = ColorPalette.Transparent,
					Padding = new Thickness(0, pagePaddingTop, 0, 0),
					Spacing = 0,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill
				};

				CreateImages();

				CreateTopRow();
				CreateMiddleRow();
				CreateBottomRow();

				pageStack.Children.Add(pageRowTop);
				pageStack.Children.Add(pageRowMiddle);
				pageStack.Children.Add(pageRowBottom);

				Content = pageStack;

				// Runs before SetBindings, so visibility is already right before any bound value
				// arrives.
				DisplayCurrentPage();

				SetBindings();

                // Fills the unit labels from Configuration.StaticUseMetricUnits. It must follow
                // the Create calls, which create those labels.
                UpdateUnitMeasures();

                // A double tap anywhere on the content flips between charging and driving without
                // consulting the model; the next RefreshDisplay sets currentPage back to the
                // model's mode if they differ. The recognizer belongs to this build's Content and
                // is replaced along with it.
                TapGestureRecognizer tgr = new TapGestureRecognizer {
                    NumberOfTapsRequired = 2
                };
                tgr.Tapped += (s, e) => {
                    ToggleCurrentPage ();
                };
                Content.GestureRecognizers.Add (tgr);
				
			}
			catch (Exception e)
			{
				// Clearing greenBox makes RefreshDisplay skip the battery animation and
				// DisplayCurrentPage after a failed build, since the build may have stopped
				// partway through creating the controls.
				greenBox = null;
				this.Log ().Debug (e);
			}

			// OnAppearing runs on every appearance, but the handler is attached only once; without
			// this guard each return to the page would add another handler and RefreshDisplay
			// would run several times per change.
			if (firstAppearance) 
			{
				firstAppearance = false;
				// Any property change on the model, whatever its name, triggers a full
				// RefreshDisplay.
				pageModel.PropertyChanged += (sender, e) => {
					RefreshDisplay();
				};
			}
		}

		/// <summary>
		/// Sets the fill height as a share of the battery: a batteryHeight of 185 and a chargeRaw
		/// of 45 give 185 * 45 / 100 = 83.25. The product is a double because batteryHeight is a
		/// double, so the division by 100 does not truncate. The work is posted to the main thread
		/// because it is reached from the PropertyChanged handler.
		/// </summary>
		private void PositionBatteryCharge()
		{
			Device.BeginInvokeOnMainThread(() => {

				greenBox.HeightRequest = (batteryHeight * chargeRaw / 100);
				// TranslateTo animates only the view's translation back to (0, 0) over 1000 ms;
				// the HeightRequest set just above is not animated.
				greenBox.TranslateTo(0, 0, 1000);
			});
		}

		/// <summary>
		/// Moves the slider marker relative to the centre of its cell, where it rests with no
		/// translation, using x = efficiencyPct * w - w / 2. With w = 130.36, a value of 0 gives
		/// -65.18 (left end), 0.5 gives 0 (centre), 0.75 gives 32.59 and 1 gives 65.18 (right end).
		/// </summary>
		private void PositionSliderArrow()
		{
			Device.BeginInvokeOnMainThread(() => {

				var xPosition = efficiencyPct * imgSliderWidth - imgSliderWidth / 2;
				imgSlider.TranslateTo(xPosition, 0, 1000);
			});
		}

		/// <summary>
		/// Handles every model change. It copies the raw values into fields, animates the two
		/// indicators when their controls exist, maps the model's Mode to a page index and
		/// reapplies visibility.
		/// </summary>
		private void RefreshDisplay()
		{
			chargeRaw = pageModel.ChargeRaw;
			efficiencyPct = pageModel.EfficiencyPct;
			// Range is kept in whole miles; the cast truncates toward zero, so 123.9 becomes 123.
			rangeRaw = (int)pageModel.RangeRaw.Miles;
			// These controls are null until the first successful build. greenBox is also cleared
			// whenever a build throws.
			if (imgSlider != null)
			{
				PositionSliderArrow();
			}
			if (greenBox != null)
			{
				PositionBatteryCharge();
			}

			// Because updateView starts true whenever greenBox exists, DisplayCurrentPage runs on
			// each change after a successful build. The mode check below updates currentPage
			// either way.
			var updateView = false;
			if (greenBox != null)
				updateView = true;

			// ModeCharging maps to 0 (ChargingPage); every other mode maps to 1 (DrivingPage).
			var dpMode = pageModel.Mode == ElectricVehicleDashboardPageModel.ModeCharging ? 0 : 1;
			if (currentPage != dpMode) 
			{
				currentPage = dpMode;
				updateView = true;
			}

			if (updateView && greenBox != null) 
			{
				DisplayCurrentPage ();
			}
		}

		/// <summary>
		/// Math.Abs(currentPage - 1) turns 0 into 1 and 1 into 0. displayedPage is left to
		/// DisplayCurrentPage, which updates it when the background changes.
		/// </summary>
		private void ToggleCurrentPage()
		{
			currentPage = Math.Abs (currentPage - 1);
			DisplayCurrentPage ();
		}

		/// <summary>
		/// Applies visibility for currentPage to controls that share grid cells. Driving shows the
		/// output value, unit and description, the lit vehicle button and the efficiency slider,
		/// with the arrow turned 180 degrees. Charging shows the completion time, the time
		/// remaining and the lit charging button, with the arrow at 0 degrees and the slider
		/// hidden. The savings grid is hidden in both modes, and every control here is
		/// dereferenced, so a completed build is required.
		/// </summary>
		private void DisplayCurrentPage()
		{
			string backgroundImageResource;

			if (currentPage == DrivingPage)
			{
				imgArrow.Rotation = 180;

				labelChargeComplete.IsVisible = false;
				labelTimeRemainingValue.IsVisible = false;
				labelTimeRemainingDescription.IsVisible = false;

				labelOutputValue.IsVisible = true;
				labelOutputUnit.IsVisible = true;
				labelOutputDescription.IsVisible = true;

				imgBtnChargingOff.IsVisible = true;
				imgBtnChargingOn.IsVisible = false;
				imgBtnDrivingOff.IsVisible = false;
				imgBtnDrivingOn.IsVisible = true;

				labelTimeRemainingValue.IsVisible = false;
				labelTimeRemainingDescription.IsVisible = false;

				savingsGrid.IsVisible = false;
				sliderGrid.IsVisible = true;
				backgroundImageResource = "BackgroundFunnel.png";

			}
			else
			{
				imgArrow.Rotation = 0;

				labelChargeComplete.IsVisible = true;
				labelTimeRemainingValue.IsVisible = true;
				labelTimeRemainingDescription.IsVisible = true;

				labelOutputValue.IsVisible = false;
				labelOutputUnit.IsVisible = false;
				labelOutputDescription.IsVisible = false;

				imgBtnChargingOff.IsVisible = false;
				imgBtnChargingOn.IsVisible = true;
				imgBtnDrivingOff.IsVisible = true;
				imgBtnDrivingOn.IsVisible = false;

				labelTimeRemainingValue.IsVisible = true;
				labelTimeRemainingDescription.IsVisible = true;

				savingsGrid.IsVisible = false;
				sliderGrid.IsVisible = false;
				backgroundImageResource = "BackgroundElipse.png";

			}

			// Only a mode change reloads the background plate's image, so repeated calls from
			// RefreshDisplay do not reset its Source each time.
			if (displayedPage != currentPage)
			{
				BackgroundPlates[1].Source = backgroundImageResource;
				displayedPage = currentPage;
			}
		}

        /// <summary>
        /// The currency symbols are the same in both branches; only the distance-based units change
        /// between mi and km.
        /// </summary>
        private void UpdateUnitMeasures()
        {
            labelOutputUnit.Text = "kW";
            labelChargeUnit.Text = "%";

			var isMetric = Configuration.StaticUseMetricUnits;
			if (!isMetric)
			{
	            labelRangeUnit.Text = "mi";
	            labelSavingsCentsPerMileDescription.Text = "per mi";
	            labelSavingsCentsPerMileUnit.Text = "¢";
	            labelSavingsVersusGasUnit.Text = "$";
	            labelSavingsWattHoursPerMileUnit.Text = "Wh/mi";
			}
			else
			{
				labelRangeUnit.Text = "km";
				labelSavingsCentsPerMileDescription.Text = "per km";
				labelSavingsCentsPerMileUnit.Text = "¢";
				labelSavingsVersusGasUnit.Text = "$";
				labelSavingsWattHoursPerMileUnit.Text = "Wh/km";

			}
        }

        /// <summary>
        /// Derives every size from Height and sets the size tier from effectivePageHeight = Height
        /// + 113. A result of 480 or less gives S, above 480 up to 568 gives M, above 568 up to 667
        /// gives L, and above 667 gives XL. Each tier sets caps for battery height, the battery
        /// width scale and slider height, and XL also sets the battery top height. For example,
        /// Height 500 gives 613, so tier L with caps 390, 204 and 100.
        /// </summary>
        private void InitializeVariables()
        {
            currentPage = DrivingPage;

            deviceSize = "S";

            // These are the tier S defaults, which the blocks below overwrite. The ranges do not
            // overlap, so at most one block applies.
            var mockupPageHeight = 270.0;
            var mockupImgSliderWidth = 164.0;
            var mockupBatteryTopHeight = 14.0;
            var mockupimgSliderHeight = 76.0;
            var effectivePageHeight = Height + ContentPageHeightDelta;
            
            if (effectivePageHeight > Iphone4Height && effectivePageHeight <= Iphone5Height)
            {
                deviceSize = "M";

                mockupPageHeight = 320.0;
                mockupImgSliderWidth = 174;
                mockupimgSliderHeight = 100;
            }

            if (effectivePageHeight > Iphone5Height && effectivePageHeight <= Iphone6Height)
            {
                deviceSize = "L";

                mockupPageHeight = 390.0;
                mockupImgSliderWidth = 204;
                mockupimgSliderHeight = 100;
            }

            if (effectivePageHeight > Iphone6Height)
            {
                deviceSize = "XL";

                mockupPageHeight = 585.0;
                mockupImgSliderWidth = 306;
                mockupBatteryTopHeight = 21;
                mockupimgSliderHeight = 150.0;
            }

            // Top padding is 2% of Height, but only for pages taller than 367; shorter pages get
            // none. Height 500 gives 10.
            pagePaddingTop = 0;

            if (Height > 367)
            {
                pagePaddingTop = Height * 0.02;
            }

            // The battery takes 37% of Height, capped at the tier maximum, and its width and top
            // height scale with it by the tier's ratios. With Height 500 in tier L the height is
            // 185 (under 390), the width 185 / 390 * 204 = 96.77 and the top 185 / 390 * 14 =
            // 6.64.
            batteryHeight = Height * 0.37;
            if (batteryHeight > mockupPageHeight)
            {
                batteryHeight = mockupPageHeight;
            }

            batteryWidth = batteryHeight / mockupPageHeight * mockupImgSliderWidth;
            batteryTopHeight = batteryHeight / mockupPageHeight * mockupBatteryTopHeight;

            // Slider height is 10% of Height capped per tier, and its width keeps a 292:112 ratio:
            // Height 500 gives 50 and 130.36.
            imgSliderHeight = Height * 0.1;
            if (imgSliderHeight > mockupimgSliderHeight)
            {
                imgSliderHeight = mockupimgSliderHeight;
            }
            imgSliderWidth = imgSliderHeight / 112.0 * 292.0;

            // Mode buttons are 15% of Height clamped to 40..60, with width in a 138:80 ratio.
            // Height 500 gives 75, clamped to 60, width 103.5; Height 200 gives 30, raised to 40,
            // width 69.
            cordAndVehicleButtonHeight = Height * 0.15;
            if (cordAndVehicleButtonHeight > 60)
            {
                cordAndVehicleButtonHeight = 60;
            }
            if (cordAndVehicleButtonHeight < 40)
            {
                cordAndVehicleButtonHeight = 40;
            }
            cordAndVehicleButtonWidth = cordAndVehicleButtonHeight / 80.0 * 138.0;

            // The three rows share Height: the middle row holds the battery and its top, and the
            // rest is split 42% above and 58% below. Height 500 leaves a remainder of 308.36,
            // giving top 129.51, middle 191.64 and bottom 178.85, which sum to 500. pagePaddingTop
            // is added on top of these.
            pageRowBottomHeight = (Height - batteryHeight - batteryTopHeight) * 0.58;
            pageRowMiddleHeight = batteryHeight + batteryTopHeight;
            pageRowTopHeight = (Height - batteryHeight - batteryTopHeight) * 0.42;

            fontSizeValueLarge = 36;
            fontSizeValueMedium = 28;
            fontSizeValueSmall = 20;

            fontSizeUnitLarge = 20;
            fontSizeUnitMedium = 16;
            fontSizeUnitSmall = 14;

            fontSizeDescriptionLarge = 18;
            fontSizeDescriptionSmall = 14;

            fontLight = CustomFontFamily.RegularMedium;
            fontLightItalic = CustomFontFamily.ItalicMedium;
        }
			
        /// <summary>
        /// Picks ten embedded resource names for the size tier and creates the images from them by
        /// position. Every array must keep the same order: battery top, outline, charging off,
        /// charging on, vehicle off, vehicle on, arrow, savings background, slider, slider
        /// background. Tiers M and L differ from S only in the outline, while XL swaps all but the
        /// savings background and the slider.
        /// </summary>
        private void CreateImages()
        {
            var imageResources = new[]
            {
                "DalleVik.Portable.Resources.EVBatteryTopS.png",
                "DalleVik.Portable.Resources.EVBatteryOutlineS.png",
                "DalleVik.Portable.Resources.EVChargeOffS.png",
                "DalleVik.Portable.Resources.EVChargeOnS.png",
                "DalleVik.Portable.Resources.EVVehicleOffS.png",
                "DalleVik.Portable.Resources.EVVehicleOnS.png",
                "DalleVik.Portable.Resources.EVArrowS.png",
                "DalleVik.Portable.Resources.EVSavingsBgS.jpg",
                "DalleVik.Portable.Resources.EVSliderS.png",
                "DalleVik.Portable.Resources.EVSliderBgS.png"
            };
			this.Log ().Debug ("CreateImages() - iPhone 4 init images");
            if (deviceSize == "M")
            {
                imageResources = new[]
                {
                    "DalleVik.Portable.Resources.EVBatteryTopS.png",
                    "DalleVik.Portable.Resources.EVBatteryOutlineM.png",
                    "DalleVik.Portable.Resources.EVChargeOffS.png",
                    "DalleVik.Portable.Resources.EVChargeOnS.png",
                    "DalleVik.Portable.Resources.EVVehicleOffS.png",
                    "DalleVik.Portable.Resources.EVVehicleOnS.png",
                    "DalleVik.Portable.Resources.EVArrowS.png",
                    "DalleVik.Portable.Resources.EVSavingsBgS.jpg",
                    "DalleVik.Portable.Resources.EVSliderS.png",
                    "DalleVik.Portable.Resources.EVSliderBgS.png"
                };
            }
            if (deviceSize == "L")
            {
                imageResources = new[]
                {
                    "DalleVik.Portable.Resources.EVBatteryTopS.png",
                    "DalleVik.Portable.Resources.EVBatteryOutlineL.png",
                    "DalleVik.Portable.Resources.EVChargeOffS.png",
                    "DalleVik.Portable.Resources.EVChargeOnS.png",
                    "DalleVik.Portable.Resources.EVVehicleOffS.png",
                    "DalleVik.Portable.Resources.EVVehicleOnS.png",
                    "DalleVik.Portable.Resources.EVArrowS.png",
                    "DalleVik.Portable.Resources.EVSavingsBgS.jpg",
                    "DalleVik.Portable.Resources.EVSliderS.png",
                    "DalleVik.Portable.Resources.EVSliderBgS.png"
                };
            }

            if (deviceSize == "XL")
            {
                imageResources = new[]
                {
                    "DalleVik.Portable.Resources.EVBatteryTopXL.png",
                    "DalleVik.Portable.Resources.EVBatteryOutlineXL.png",
                    "DalleVik.Portable.Resources.EVChargeOffXL.png",
                    "DalleVik.Portable.Resources.EVChargeOnXL.png",
                    "DalleVik.Portable.Resources.EVVehicleOffXL.png",
                    "DalleVik.Portable.Resources.EVVehicleOnXL.png",
                    "DalleVik.Portable.Resources.EVArrowXL.png",
                    "DalleVik.Portable.Resources.EVSavingsBgS.jpg",
                    "DalleVik.Portable.Resources.EVSliderS.png",
                    "DalleVik.Portable.Resources.EVSliderBgXL.png"
                };
            }
				
            // Sizes come from InitializeVariables. The arrow and the savings background get no
            // size and fit the cell they are placed in.
            imgBatteryTop = new Image { WidthRequest = batteryWidth, HeightRequest = batteryTopHeight, Source = ImageSource.FromResource(imageResources[0]) };
            imgBatteryOutline = new Image { WidthRequest = batteryWidth, HeightRequest = batteryHeight, Source = ImageSource.FromResource(imageResources[1]) };
			imgBtnChargingOff = new Image { HeightRequest = cordAndVehicleButtonHeight, WidthRequest = cordAndVehicleButtonWidth, Source = ImageSource.FromResource(imageResources[2]) };
			imgBtnChargingOn = new Image { HeightRequest = cordAndVehicleButtonHeight, WidthRequest = cordAndVehicleButtonWidth, Source = ImageSource.FromResource(imageResources[3]) };
			imgBtnDrivingOff = new Image { HeightRequest = cordAndVehicleButtonHeight, WidthRequest = cordAndVehicleButtonWidth, Source = ImageSource.FromResource(imageResources[4]) };
			imgBtnDrivingOn = new Image { HeightRequest = cordAndVehicleButtonHeight, WidthRequest = cordAndVehicleButtonWidth, Source = ImageSource.FromResource(imageResources[5]) };
            imgArrow = new Image { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource(imageResources[6]) };
            imgSavingsBg = new Image { Aspect = Aspect.Fill, Source = ImageSource.FromResource(imageResources[7]) };
            // The slider marker gets only a height, so its width follows the image's aspect ratio.
            // The background gets both sizes and fills the centre slider column.
            imgSlider = new Image { Aspect = Aspect.AspectFit, HeightRequest = imgSliderHeight, Source = ImageSource.FromResource(imageResources[8]) };
            imgSliderBg = new Image { Aspect = Aspect.AspectFit, WidthRequest = imgSliderWidth, HeightRequest = imgSliderHeight, Source = ImageSource.FromResource(imageResources[9]) };
        }

        /// <summary>
        /// Builds a grid of four rows and three columns whose centre column is batteryWidth wide,
        /// so it lines up with the battery in the middle row. The rows hold a spacer, the mode
        /// buttons and main value, the description, and the arrow. Space left after the 7% margin
        /// row and the 22-unit label row is split 55/45 between the first and last rows. For Height
        /// 500 the margin is 35 and the leftover is 129.51 - 35 - 22 = 72.51, giving rows of 39.88
        /// and 32.63.
        /// </summary>
        private void CreateTopRow()
        {
            var labelRemainingTopMargin = Height * 0.07;
            var labelRemainingFixedHeight = 22.0;

            var pageContentTopUnusedSpace = pageRowTopHeight - labelRemainingTopMargin - labelRemainingFixedHeight;
            var topRowTop = pageContentTopUnusedSpace * 0.55;
            var topRowBottom = pageContentTopUnusedSpace * 0.45;

            pageRowTop = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = ColorPalette.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                HeightRequest = pageRowTopHeight,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = topRowTop },
                    new RowDefinition { Height = labelRemainingTopMargin },
                    new RowDefinition { Height = labelRemainingFixedHeight },
                    new RowDefinition { Height = topRowBottom },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(batteryWidth) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // SetBindings binds this Text to ChargeCompleteTime; the label sits in row 0 spanning
            // all three columns.
            labelChargeComplete = new Label {
                Text = "complete at 5:29 PM",
                FontSize = fontSizeUnitSmall,
                FontFamily = fontLightItalic,
                FontAttributes = FontAttributes.Italic,
                TextColor = fontBlue,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center
            };

            labelTimeRemainingValue = new Label
            {
                Text = "1:14",
                FontSize = fontSizeValueMedium,
                FontAttributes = FontAttributes.Bold,
                TextColor = fontBlue,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };
            labelTimeRemainingDescription = new Label
            {
                Text = "Remaining",
                FontSize = fontSizeDescriptionLarge,
                FontFamily = fontLight,
                TextColor = fontBlack,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };

            // Holds the output value and its kW unit side by side in the centre of row 1, sharing
            // that cell with the time-remaining value.
            var stackKw = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Spacing=4,
                Padding = 0
            };

            labelOutputValue = new Label
            {
                Text = "0.0",
                FontSize = fontSizeValueMedium,
                FontAttributes = FontAttributes.Bold,
                TextColor = fontBlue,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };
            labelOutputUnit = new Label
            {
                Text = "kW",
                FontSize = fontSizeUnitMedium,
                FontFamily = fontLight,
                TextColor = fontBlue,
                TranslationY = -2,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };

            labelOutputDescription = new Label
            {
                Text = "Output",
                FontSize = fontSizeDescriptionLarge,
                FontFamily = fontLight,
                TextColor = fontBlack,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };

            // Holds only the arrow, in its middle row. The rows are 20%, 50% and 30% of the last
            // top-row height, so with 32.63 the arrow row is 16.32.
            var stackOutput = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = ColorPalette.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = topRowBottom * 0.2 },
                    new RowDefinition { Height = topRowBottom * 0.5 },
                    new RowDefinition { Height = topRowBottom * 0.3 },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            stackOutput.Children.Add(imgArrow, 0, 1);

            stackKw.Children.Add(labelOutputValue);
            stackKw.Children.Add(labelOutputUnit);

            // Children.Add(view, left, right, top, bottom) spans columns 0 to 2 in row 0, and the
            // other calls place views by (column, row). Each mode's pair of controls goes into the
            // same cell, and DisplayCurrentPage hides one of them.
            pageRowTop.Children.Add(labelChargeComplete, 0, 3, 0, 1);
            pageRowTop.Children.Add(imgBtnChargingOff, 0, 1);
            pageRowTop.Children.Add(imgBtnChargingOn, 0, 1);
            pageRowTop.Children.Add(stackKw, 1, 1);
            pageRowTop.Children.Add(labelTimeRemainingValue, 1, 1);
            pageRowTop.Children.Add(imgBtnDrivingOff, 2, 1);
            pageRowTop.Children.Add(imgBtnDrivingOn, 2, 1);
            pageRowTop.Children.Add(labelOutputDescription, 1, 2);
            pageRowTop.Children.Add(labelTimeRemainingDescription, 1, 2);
            pageRowTop.Children.Add(stackOutput, 1, 3);

        }

        /// <summary>
        /// Builds one row with three columns: charge on the left, the battery in a batteryWidth
        /// centre column and range on the right. The row height equals batteryHeight +
        /// batteryTopHeight, matching pageRowMiddleHeight.
        /// </summary>
        private void CreateMiddleRow()
        {
            pageRowMiddle = new Grid
            {
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = ColorPalette.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                HeightRequest = pageRowMiddleHeight,
				RowSpacing = 0,
				ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = batteryHeight + batteryTopHeight },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(batteryWidth) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            var stackChargeLabel = new StackLayout
            {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Padding = 0
            };
            var stackChargeValue = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 4,
                Padding = 0
            };
            // The initial text comes from the chargeRaw field, which keeps the value from the
            // previous RefreshDisplay; SetBindings then binds Text to Charge.
            labelChargeValue = new Label
            {
                Text = string.Format("{0}", chargeRaw),
                FontSize = fontSizeValueLarge,
                FontAttributes = FontAttributes.Bold,
                TextColor = fontBlue,
                XAlign = TextAlignment.End,
                YAlign = TextAlignment.End
            };
            labelChargeUnit = new Label
            {
                Text = "%",
                FontSize = fontSizeUnitMedium,
                FontFamily = fontLight,
                TextColor = fontBlue,
				XAlign = TextAlignment.Start,
                YAlign = TextAlignment.End,
				TranslationY = -4
            };
			stackChargeValue.Children.Add(labelChargeValue);
			stackChargeValue.Children.Add(labelChargeUnit);

            stackChargeLabel.Children.Add(stackChargeValue);
            stackChargeLabel.Children.Add(new Label
            {
                Text = "Charge",
                FontSize = fontSizeDescriptionLarge,
                FontFamily = fontLight,
                TextColor = fontBlack,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Start
            });

            // Two rows: the battery top image above, and below it the body, where the white box,
            // greenBox and the outline are stacked in one cell. Later children draw on top, so the
            // outline covers the edges of the fill.
            var stackBattery = new Grid
            {
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = ColorPalette.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
				RowSpacing = 0,
				ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = batteryTopHeight },
                    new RowDefinition { Height = batteryHeight },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(batteryWidth) }
                }
            };
            var boxViewWhite = new BoxView {
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = batteryHeight,
                WidthRequest = batteryWidth,
                BackgroundColor = ColorPalette.White
            };
            // Starts at full battery height; PositionBatteryCharge lowers HeightRequest to the
            // charge share, and End alignment keeps the shrinking bar at the bottom of its cell.
            greenBox = new BoxView {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = batteryHeight,
                WidthRequest = batteryWidth,
                BackgroundColor = ColorPalette.BatteryBackground,
                AnchorX = 0.5
            };

            stackBattery.Children.Add(imgBatteryTop, 0, 0);
            stackBattery.Children.Add(boxViewWhite, 0,1);
			stackBattery.Children.Add(greenBox, 0, 1);
            stackBattery.Children.Add(imgBatteryOutline, 0, 1);

            var stackRangeLabel = new StackLayout
            {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Padding = 0
            };
            var stackRangeValue = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 4,
                Padding = 0
            };
            // The initial text is the rangeRaw field in whole miles; SetBindings then binds it to
            // RangeRaw through a UserUnitsConverter.
            labelRangeValue = new Label
            {
                Text = string.Format("{0}", rangeRaw),
                FontSize = fontSizeValueLarge,
                FontAttributes = FontAttributes.Bold,
                TextColor = fontBlue,
				XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };
            labelRangeUnit = new Label
            {
                Text = "mi",
                FontSize = fontSizeUnitMedium,
                FontFamily = fontLight,
                TextColor = fontBlue,
				XAlign = TextAlignment.Start,
                YAlign = TextAlignment.End,
                TranslationY = -4
            };
            stackRangeValue.Children.Add(labelRangeValue);
            stackRangeValue.Children.Add(labelRangeUnit);
            stackRangeLabel.Children.Add(stackRangeValue);
            stackRangeLabel.Children.Add(new Label
            {
                Text = "Range",
                FontSize = fontSizeDescriptionLarge,
                FontFamily = fontLight,
                TextColor = fontBlack,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Start
            });

            pageRowMiddle.Children.Add(stackChargeLabel, 0, 0);
            pageRowMiddle.Children.Add(stackBattery, 1, 0);
            pageRowMiddle.Children.Add(stackRangeLabel, 2, 0);
        }

        /// <summary>
        /// Builds the bottom row as a single cell holding both the efficiency slider and the
        /// savings panel; DisplayCurrentPage controls which one shows.
        /// </summary>
        private void CreateBottomRow()
        {
			// Top padding of the bottom row is 10 on pages up to 367 high and pagePaddingTop above
			// that. Height 500 gives 10 either way, and Height 800 gives 16.
			double greenBoxHeightOffset = 10;
			if(Height > 367)
			{
				greenBoxHeightOffset = pagePaddingTop;
			}

            pageRowBottom = new Grid
            {
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = ColorPalette.Transparent,
                Padding = new Thickness(0, greenBoxHeightOffset, 0, 0),
				RowSpacing = 0,
				ColumnSpacing = 0,
                HeightRequest = pageRowBottomHeight,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Three auto-height rows and three columns, the centre column exactly imgSliderWidth
            // wide, so the slider background and marker fill it and the low and high range stacks
            // sit on either side.
            sliderGrid = new Grid {
                VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = ColorPalette.Transparent,
                Padding = new Thickness(0),
                ColumnSpacing = 5,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(imgSliderWidth) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

			// Low range goes on the left of the slider and high range on the right. Their value
			// and unit labels start as "0" and "mi" until SetBindings attaches them to RangeMinRaw
			// and RangeMaxRaw.
			var stackRangeMin = new StackLayout {
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Center,
				Spacing = 0,
				Padding = 0,
			};

			var stackRangeMinValue = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Center,
				Spacing = 4,
				Padding = 0
			};
			labelRangeValueMin = new Label {
				Text = "0",
				FontSize = fontSizeValueSmall,
				FontAttributes = FontAttributes.Bold,
				TextColor = fontBlue,
				XAlign = TextAlignment.End,
				YAlign = TextAlignment.End
			};
			labelRangeUnitMin = new Label {
				Text = "mi",
				FontSize = fontSizeUnitSmall,
				FontFamily = fontLight,
				TextColor = fontBlue,
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.End
			};
			stackRangeMinValue.Children.Add(labelRangeValueMin);
			stackRangeMinValue.Children.Add(labelRangeUnitMin);

			stackRangeMin.Children.Add(stackRangeMinValue);
			stackRangeMin.Children.Add(new Label {
				Text = "Low Range",
				FontSize = fontSizeDescriptionSmall,
				FontFamily = fontLight,
				TextColor = fontBlack,
				XAlign = TextAlignment.Center
			});

			// Returns the marker to the centre almost at once (1 ms); PositionSliderArrow later
			// moves it from there.
			imgSlider.TranslateTo(0, 0, 1);

            var stackRangeMax = new StackLayout {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Padding = 0
            };

            var stackRangeMaxValue = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 4,
                Padding = 0
            };
            labelRangeValueMax = new Label
            {
                Text = "0",
                FontSize = fontSizeValueSmall,
                FontAttributes = FontAttributes.Bold,
                TextColor = fontBlue,
                XAlign = TextAlignment.End,
                YAlign = TextAlignment.End
            };
            labelRangeUnitMax = new Label
            {
                Text = "mi",
                FontSize = fontSizeUnitSmall,
                FontFamily = fontLight,
                TextColor = fontBlue,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.End
            };
            stackRangeMaxValue.Children.Add(labelRangeValueMax);
            stackRangeMaxValue.Children.Add(labelRangeUnitMax);

            stackRangeMax.Children.Add(stackRangeMaxValue);
            stackRangeMax.Children.Add(new Label
            {
                Text = "High Range",
                FontSize = fontSizeDescriptionSmall,
                FontFamily = fontLight,
                TextColor = fontBlack,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Start
            });

            var stackLabelRange = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Padding = 0
            };
            stackLabelRange.Children.Add(new Label
            {
                Text = "Driving Efficiency",
                FontSize = fontSizeDescriptionSmall,
                FontFamily = fontLight,
                TextColor = fontBlack,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Start
            });

            // The background and the marker share cell (1, 0), and the marker is added last so it
            // draws on top. The caption spans all three columns of row 1.
            sliderGrid.Children.Add(stackRangeMin, 0, 0);
            sliderGrid.Children.Add(imgSliderBg, 1, 0);
            sliderGrid.Children.Add(imgSlider, 1, 0);
            sliderGrid.Children.Add(stackRangeMax, 2, 0);
            sliderGrid.Children.Add(stackLabelRange, 0, 3, 1, 2);

            // The savings panel is 90% of Width, capped at 606, and 20% of Height tall; Width 375
            // gives 337.5.
            var savingsWidth = Width * 0.9;
            if (savingsWidth > 606)
            {
                savingsWidth = 606;
            }

            var savingsHeight = Height * 0.2;

            // The panel column is centred between two star columns, and its bottom padding is 5%
            // of Width.
            savingsGrid = new Grid {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = ColorPalette.Transparent,
                WidthRequest =  Width,
                Padding = new Thickness(0, 0, 0, Width * 0.05),
                RowDefinitions =
                {
                    new RowDefinition { Height = savingsHeight },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = savingsWidth },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Three cells in a 1:2:1 width ratio: cents per distance, saved versus gas (twice as
            // wide) and energy per distance. Each cell is a grid with value and caption rows in a
            // 5:3 height ratio.
            var savingsGridTop = new Grid {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = savingsWidth,
                Padding = new Thickness(5, 0, 5, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = savingsHeight }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // This cell alone has a bottom padding of 5, which raises its value and caption within
            // the same row height.
            var savingsGridCentsPerMile = new Grid {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = savingsHeight,
                Padding = new Thickness(0, 0, 0, 5),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            var stackCentsPerMile = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 2,
                Padding = 0
            };
            labelSavingsCentsPerMileValue = new Label
            {
                Text = "8",
                FontSize = fontSizeValueMedium,
                FontAttributes = FontAttributes.Bold,
                TextColor = fontBlue,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };
            labelSavingsCentsPerMileUnit = new Label
            {
                Text = "¢",
                FontSize = fontSizeUnitLarge,
                FontFamily = fontLight,
                TextColor = fontBlue,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Start
            };
            labelSavingsCentsPerMileDescription = new Label
            {
                Text = "per mi",
                FontSize = fontSizeDescriptionLarge,
                FontFamily = fontLight,
                TextColor = fontGrey,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Start
            };

            stackCentsPerMile.Children.Add(labelSavingsCentsPerMileValue);
            stackCentsPerMile.Children.Add(labelSavingsCentsPerMileUnit);

            savingsGridCentsPerMile.Children.Add(stackCentsPerMile, 0, 0);
            savingsGridCentsPerMile.Children.Add(labelSavingsCentsPerMileDescription, 0, 1);

            var savingsGridSavedVsGas = new Grid {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = savingsHeight,
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            var stackSavedVSGas = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Padding = 0
            };
            labelSavingsVersusGasValue = new Label
            {
                Text = "813",
                FontSize = fontSizeValueLarge,
                FontAttributes = FontAttributes.Bold,
                TextColor = fontBlue,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };
            labelSavingsVersusGasUnit = new Label
            {
                Text = "$",
                FontSize = fontSizeUnitLarge,
                FontFamily = fontLight,
                TextColor = fontBlue,
				XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Start,
                TranslationY = 2
            };
            // The unit is added before the value, so the currency symbol prints in front of the
            // number.
            stackSavedVSGas.Children.Add(labelSavingsVersusGasUnit);
            stackSavedVSGas.Children.Add(labelSavingsVersusGasValue);

            savingsGridSavedVsGas.Children.Add(stackSavedVSGas, 0, 0);
            savingsGridSavedVsGas.Children.Add(new Label
            {
                Text = "saved vs gas",
                FontSize = fontSizeDescriptionLarge,
                FontFamily = fontLight,
                TextColor = fontGrey,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Start
            }, 0, 1);

            var savingsGridWattHoursPerMile = new Grid {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = savingsHeight,
                Padding = new Thickness(0, 0, 10, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            labelSavingsWattHoursPerMileValue = new Label {
                Text = "59",
                FontSize = fontSizeValueMedium,
                FontAttributes = FontAttributes.Bold,
                TextColor = fontBlue,
				XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };
            labelSavingsWattHoursPerMileUnit = new Label {
                Text = "Wh/mi",
                FontSize = fontSizeDescriptionLarge,
                FontFamily = fontLight,
                TextColor = fontGrey,
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Start,
                WidthRequest = 60
            };

            savingsGridWattHoursPerMile.Children.Add(labelSavingsWattHoursPerMileValue, 0, 0);
            savingsGridWattHoursPerMile.Children.Add(labelSavingsWattHoursPerMileUnit, 0, 1);

            savingsGridTop.Children.Add(savingsGridCentsPerMile, 0, 0);
            savingsGridTop.Children.Add(savingsGridSavedVsGas, 1, 0);
            savingsGridTop.Children.Add(savingsGridWattHoursPerMile, 2, 0);

            // The background image and the figures share the centre cell of row 0, with the
            // figures drawn over it; the caption goes below in row 1.
            savingsGrid.Children.Add(imgSavingsBg, 1, 0);
            savingsGrid.Children.Add(savingsGridTop, 1, 0);
            savingsGrid.Children.Add(new Label
                {
                    Text = "lifetime average",
                    FontSize = fontSizeUnitMedium,
                    TextColor = fontBlue,
                    XAlign = TextAlignment.Center,
                    YAlign = TextAlignment.Start
                }, 1, 1);

            // Both panels go into the same single cell and neither is hidden here, so
            // DisplayCurrentPage must run after this to pick one.
            pageRowBottom.Children.Add(savingsGrid, 0, 0);
            pageRowBottom.Children.Add(sliderGrid, 0, 0);

        }

        /// <summary>
        /// Binds the new labels to model properties. It must run after the Create methods, because
        /// the labels are null before them, and the bindings resolve against the page's
        /// BindingContext.
        /// </summary>
        private void SetBindings()
        {
			// Each value and unit label pair binds the same model property through a
			// UserUnitsConverter that differs only in its UserUnitsDisplay argument:
			// WholeNumberOnly for the value and UnitsOnly for the unit.
			labelRangeValueMax.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.RangeMaxRaw, converter: new UserUnitsConverter(UserUnits.MiKm, "F1", string.Empty, UserUnitsDisplay.WholeNumberOnly));
			labelRangeUnitMax.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.RangeMaxRaw, converter: new UserUnitsConverter(UserUnits.MiKm, "F1", string.Empty, UserUnitsDisplay.UnitsOnly));

			labelRangeValueMin.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.RangeMinRaw, converter: new UserUnitsConverter(UserUnits.MiKm, "F1", string.Empty, UserUnitsDisplay.WholeNumberOnly));
			labelRangeUnitMin.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.RangeMinRaw, converter: new UserUnitsConverter(UserUnits.MiKm, "F1", string.Empty, UserUnitsDisplay.UnitsOnly));

			labelRangeValue.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.RangeRaw, converter: new UserUnitsConverter(UserUnits.MiKm, "F1", string.Empty, UserUnitsDisplay.WholeNumberOnly));
			labelRangeUnit.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.RangeRaw, converter: new UserUnitsConverter(UserUnits.MiKm, "F1", string.Empty, UserUnitsDisplay.UnitsOnly));

			// Charge
            labelChargeValue.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.Charge);

			// Output
            labelOutputValue.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.Output);

			// Charge Time
            labelTimeRemainingValue.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.ChargeTimeRemaining);
			labelChargeComplete.SetBinding<ElectricVehicleDashboardPageModel>(Label.TextProperty, evvm => evvm.ChargeCompleteTime);
        }

	}
}
