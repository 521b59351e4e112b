/*
 * Builds the home page's whole view tree in code instead of XAML. Each control is wired with
 * bindings whose paths are HomePageModel member names taken with nameof, so they resolve against
 * whatever BindingContext the page is given at runtime. Vehicle details use nested paths through
 * CurrentGarageMember, built by GarageMemberPath. The result is one vertical stack inside a
 * ScrollView. A few controls are stored in members of this partial class, and the arc canvas is
 * hooked to SkiaArcOnPaint, so other code in the class can reach or draw on them.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using SkiaSharp.Views.Forms;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class HomePage
    {
        public HomePage()
        {
            // The constructor's only step is building the content, so the page has its full
            // control tree as soon as it exists.
            Content = CreateContent();
        }

        /// <summary>
        /// Builds a dotted binding path below the current vehicle. For example, passing "ModelYear"
        /// gives "CurrentGarageMember.ModelYear". The binding then follows CurrentGarageMember
        /// first and reads the named property from that object.
        /// </summary>
        private static string GarageMemberPath(string property) =>
            $"{nameof(HomePageModel.CurrentGarageMember)}.{property}";

        /// <summary>
        /// Returns a ScrollView and, along the way, assigns HomeIgSecOnOffButton, VehicleImage,
        /// SkiaArc and gauges. Those members stay unset until this has run.
        /// </summary>
        private View CreateContent()
        {
            // Login UI Wiring
            var homeSignupButton = new Button();
            homeSignupButton.SetBinding(Button.CommandProperty, nameof(HomePageModel.SignUpCommand));

            var homeLoginButton = new Button();
            homeLoginButton.SetBinding(Button.CommandProperty, nameof(HomePageModel.LoginCommand));

            var homePageGuestLabel = new Label();
            // Uses the same flag as the add-vehicle button, so the guest message and that button
            // appear and disappear together.
            homePageGuestLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.ShouldShowAddVehicleButton));
            homePageGuestLabel.SetBinding(Label.TextProperty, nameof(HomePageModel.HomePageGuestMessage));

            var homeLoginStack = new StackLayout
            {
                Children = { homePageGuestLabel, homeSignupButton, homeLoginButton }
            };
            // The inverted converter shows the sign-up and login block only while IsLoggedIn is
            // false, and hides it once it turns true.
            homeLoginStack.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.IsLoggedIn),
                converter: new InvertedBoolConverter());
            //End Login UI Wiring

            var yearLabel = new Label();
            // These three labels show the current vehicle's year, model and name, all read through
            // the CurrentGarageMember path.
            yearLabel.SetBinding(Label.TextProperty, GarageMemberPath(nameof(IGarageable.ModelYear)));

            var modelLabel = new Label();
            modelLabel.SetBinding(Label.TextProperty, GarageMemberPath(nameof(IGarageable.Model)));

            var shortNameLabel = new Label();
            shortNameLabel.SetBinding(Label.TextProperty, GarageMemberPath(nameof(IGarageable.Name)));

            var nicknameStack = new StackLayout
            {
                Children = { yearLabel, modelLabel, shortNameLabel }
            };

            // Visibility, displayed status and tap command each come from a separate model
            // property. The button can therefore be hidden by IsRemoteEnabled while its status
            // keeps updating.
            HomeIgSecOnOffButton = new IgnitionSecurityButton();
            HomeIgSecOnOffButton.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.IsRemoteEnabled));
            HomeIgSecOnOffButton.SetBinding(IgnitionSecurityButton.VehicleIgnitionSecurityStatusProperty, nameof(HomePageModel.VehicleIgnitionSecurityStatus));
            HomeIgSecOnOffButton.SetBinding(IgnitionSecurityButton.CommandProperty, nameof(HomePageModel.ShowIgnitionSecurityCommand));

            var powerToggleTapGestureRecognizer = new TapGestureRecognizer();
            // The tap passes the current vehicle object itself as the command parameter, so
            // ToggleGeneratorPowerCommand receives which vehicle to act on.
            powerToggleTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(HomePageModel.CurrentGarageMember));
            powerToggleTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageModel.ToggleGeneratorPowerCommand));

            var powerToggleImage = new Image();
            powerToggleImage.GestureRecognizers.Add(powerToggleTapGestureRecognizer);

            VehicleImage = new SvgCachedImage();
            VehicleImage.SetBinding(CachedImage.SourceProperty, GarageMemberPath(nameof(IGarageable.PrimaryImageUrl)));
            // The error placeholder and the loading placeholder are bound to the same silhouette,
            // so a failed load looks the same as one still in progress.
            VehicleImage.SetBinding(CachedImage.ErrorPlaceholderProperty, GarageMemberPath(nameof(IGarageable.PlaceholderSilhouette)));
            VehicleImage.SetBinding(CachedImage.LoadingPlaceholderProperty, GarageMemberPath(nameof(IGarageable.PlaceholderSilhouette)));

            var mainIconContainer = new Grid
            {
                Children = { VehicleImage }
            };
            // The background colour and scale apply to the whole image container, so scaling
            // resizes the vehicle image together with its background.
            mainIconContainer.SetBinding(VisualElement.BackgroundColorProperty, nameof(HomePageModel.VehicleImageBackgroundColor));
            mainIconContainer.SetBinding(VisualElement.ScaleProperty, nameof(HomePageModel.VehicleImageScale));

            SkiaArc = new SKCanvasView();
            // Drawing is done by the handler each time the canvas needs to be painted.
            SkiaArc.PaintSurface += SkiaArcOnPaint;

            var arcContainer = new Grid
            {
                Children = { SkiaArc }
            };
            // ShowAnimation controls both this container and the canvas itself. If either binding
            // resolves to false, the arc is hidden.
            arcContainer.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.ShowAnimation));

            var vehicleTapGestureRecognizer = new TapGestureRecognizer();
            vehicleTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageModel.ShowSelectedVehicleCommand));
            mainIconContainer.GestureRecognizers.Add(vehicleTapGestureRecognizer);

            // Second visibility binding on the same flag as the arc's container.
            SkiaArc.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.ShowAnimation));

            var addVehicleButton = new Button();
            addVehicleButton.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.ShouldShowAddVehicleButton));
            addVehicleButton.SetBinding(Button.CommandProperty, nameof(HomePageModel.AddVehicleCommand));
            addVehicleButton.SetBinding(Button.TextProperty, nameof(HomePageModel.AddVehicleLabel));

            var otherVehiclesStatusImage = new Image();
            // The alert image and the other-vehicles button use separate flags, so either can show
            // without the other.
            otherVehiclesStatusImage.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.OtherVehiclesHaveActiveAlerts));

            var otherVehiclesButton = new Button();
            otherVehiclesButton.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.ShouldShowAllVehiclesButton));
            otherVehiclesButton.SetBinding(Button.CommandProperty, nameof(HomePageModel.ShowVehicleSelectionCommand));

            var otherVehiclesStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { otherVehiclesStatusImage, otherVehiclesButton }
            };

            var refreshTelemetryButton = new Button();
            refreshTelemetryButton.SetBinding(Button.CommandProperty, nameof(HomePageModel.RefreshTelemetryCommand));

            var timestampLabel = new Label();
            timestampLabel.SetBinding(Label.TextProperty, nameof(HomePageModel.TimestampText));

            // The refresh button has its own flag, while the whole row also depends on
            // IsTelemetryEnabled. The button appears only when both are true.
            refreshTelemetryButton.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.IsDisplayRefresh));

            var telemetryActivityIndicator = new ActivityIndicator();
            // IsRefreshing drives both spinning and visibility, so the indicator takes no space
            // while idle.
            telemetryActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(HomePageModel.IsRefreshing));
            telemetryActivityIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.IsRefreshing));

            var telemetryStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { timestampLabel, refreshTelemetryButton, telemetryActivityIndicator }
            };
            // Hiding this row also hides the timestamp, the refresh button and the spinner,
            // whatever their own bindings say.
            telemetryStack.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.IsTelemetryEnabled));

            var wakeIcon = new Image();
            wakeIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(HomePageModel.IsWakeIconVisible));

            var wakeTapGestureRecognizer = new TapGestureRecognizer();
            wakeTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageModel.WakeCommand));
            wakeIcon.GestureRecognizers.Add(wakeTapGestureRecognizer);

            // The wake icon's opacity is bound separately from its visibility, so it can stay
            // shown but dimmed.
            wakeIcon.SetBinding(VisualElement.OpacityProperty, nameof(HomePageModel.WakeIconOpacity));

            var wakeLabel = new Label();
            wakeLabel.SetBinding(Label.TextProperty, nameof(HomePageModel.WakeText));

            var wakeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { wakeIcon, wakeLabel }
            };

            // The gauge layout comes from GaugeConfiguration. Taps on a gauge and on its more
            // button go to two different model commands.
            gauges = new GaugesView();
            gauges.SetBinding(GaugesView.GaugeConfigurationProperty, nameof(HomePageModel.GaugeConfiguration));
            gauges.SetBinding(GaugesView.GaugeTappedCommandProperty, nameof(HomePageModel.GaugeTappedCommand));
            gauges.SetBinding(GaugesView.MoreButtonTappedCommandProperty, nameof(HomePageModel.MoreGaugeTappedCommand));

            // Children are stacked top to bottom in the listed order. In the unnamed Grid, both
            // containers sit in the same cell, and mainIconContainer, added later, is drawn over
            // the arc.
            return new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        homeLoginStack,
                        nicknameStack,
                        HomeIgSecOnOffButton,
                        powerToggleImage,
                        new Grid { Children = { arcContainer, mainIconContainer } },
                        addVehicleButton,
                        otherVehiclesStack,
                        telemetryStack,
                        wakeStack,
                        gauges
                    }
                }
            };
        }
    }
}
