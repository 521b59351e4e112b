/*
 * Builds the home page's view tree in code: converter resources, a background canvas, and a grid
 * with header, gauge and card rows in a 56/10/34 star ratio, all driven by bindings.
 */
using System;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.I18n;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using System.Linq;
using SkiaSharp.Views.Forms;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class HomePage : TabPageBase
    {
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// When gauges are hidden, a trigger stretches the top section over the gauge row as well.
        /// </summary>
        private void InitializeComponent()
        {
            var reverseBooleanConverter = new ReverseBooleanConverter();
            var stringToAppSkuTitleCaseConverter = new StringToAppSkuTitleCaseConverter();
            var allTrueConverter = new Xamarin.CommunityToolkit.Converters.VariableMultiValueConverter
            {
                ConditionType = Xamarin.CommunityToolkit.Helpers.MultiBindingCondition.All
            };
            var homePageCardTemplateSelector = new HomePageCardTemplateSelector();

            Resources = new ResourceDictionary
            {
                { "stringNotNullOrEmptyConverter", new StringNotNullOrEmptyConverter() },
                { "AllTrueConverter", allTrueConverter },
                { "stringToAppSkuTitleCaseConverter", stringToAppSkuTitleCaseConverter },
                { "reverseBooleanConverter", reverseBooleanConverter },
                { "objectHasValueConverter", new ObjectHasValueConverter() },
                { "nullToBoolConverter", new NullToBoolConverter() },
                { "boolToAbsoluteGridHeightConverter", new BoolToAbsoluteGridHeightConverter() },
                { "timeElapsedConverter", new TimeElapsedConverter() },
                { "homePageCardTemplateSelector", homePageCardTemplateSelector },
                { "NotNullToBoolConverter", new NotNullToBoolConverter() }
            };

            AutomationId = "HomePage";
            BackgroundColor = ColorPalette.LightGray;
            SetValue(PageBase.ShowLogoProperty, true);

            var isIOS = Device.RuntimePlatform == Device.iOS;
            var isAndroid = Device.RuntimePlatform == Device.Android;

            // Named elements
            SkiaArc = new SKCanvasView { StyleId = "SkiaArc" };
            HomeIgSecOnOffButton = new IgnitionSecurityButton { StyleId = "HomeIgSecOnOffButton" };
            VehicleImage = new SvgCachedImage { StyleId = "VehicleImage" };
            gauges = new GaugesView { StyleId = "gauges" };

            var rootGrid = new Grid
            {
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var backgroundCanvas = new SKCanvasView();
            Grid.SetRow(backgroundCanvas, 0);
            backgroundCanvas.PaintSurface += SkiaHomePageBackgroundOnPaint;
            rootGrid.Children.Add(backgroundCanvas);

            var contentGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(56, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(34, GridUnitType.Star) }
                }
            };
            Grid.SetRow(contentGrid, 0);

            // Top section
            var topStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(topStack, 0);
            Grid.SetRowSpan(topStack, 1);
            topStack.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsVisible", source: gauges),
                Value = false,
                Setters = { new Setter { Property = Grid.RowSpanProperty, Value = 2 } }
            });

            topStack.Children.Add(new ActiveAlertBannerView { Padding = new Thickness(0) });

            var vehicleModelAndNameStack = new Grid
            {
                AutomationId = "vehicleModelAndNameStack",
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = isIOS ? 40 : 45 },
                    new RowDefinition { Height = isIOS ? 65 : 40 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) }
                }
            };

            Grid.SetRow(SkiaArc, 0);
            Grid.SetRowSpan(SkiaArc, 3);
            Grid.SetColumnSpan(SkiaArc, 3);
            SkiaArc.Margin = isIOS ? new Thickness(0, 0, 0, 10) : new Thickness(0);
            SkiaArc.HorizontalOptions = LayoutOptions.FillAndExpand;
            SkiaArc.PaintSurface += SkiaArcOnPaint;
            SkiaArc.VerticalOptions = LayoutOptions.FillAndExpand;
            SkiaArc.Triggers.Add(new DataTrigger(typeof(SKCanvasView))
            {
                Binding = new Binding("AppSku"),
                Value = "IND",
                Setters =
                {
                    new Setter
                    {
                        Property = View.MarginProperty,
                        Value = isIOS ? new Thickness(0, 0, 0, 30) : new Thickness(0)
                    }
                }
            });
            vehicleModelAndNameStack.Children.Add(SkiaArc);

            // Guest buttons
            var guestButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                Margin = new Thickness(27, 20, 27, 20),
                Spacing = 20
            };
            guestButtons.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoggedIn", converter: reverseBooleanConverter));
            Grid.SetRow(guestButtons, 0);
            Grid.SetRowSpan(guestButtons, 3);
            Grid.SetColumnSpan(guestButtons, 3);

            var signUpButton = new ButtonSecondary
            {
                FontSize = FontHelper.TitleText,
                FontFamily = (string)CustomFontFamily.DefaultButton,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "btnSignUp",
                Text = Translate("SignUp")
            };
            signUpButton.SetBinding(Button.CommandProperty, "SignUpCommand");
            guestButtons.Children.Add(signUpButton);

            var logInButton = new ButtonSecondary
            {
                FontFamily = (string)CustomFontFamily.DefaultButton,
                FontSize = FontHelper.TitleText,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "btnLogIn",
                Text = Translate("GuestLoginButtonText")
            };
            logInButton.SetBinding(Button.CommandProperty, "LoginCommand");
            guestButtons.Children.Add(logInButton);

            vehicleModelAndNameStack.Children.Add(guestButtons);

            // Guest message
            var guestMessageLabel = new Label
            {
                HeightRequest = 80,
                Margin = new Thickness(27, 72, 27, 20),
                FontSize = FontHelper.TitleText,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(guestMessageLabel, 1);
            Grid.SetRowSpan(guestMessageLabel, 3);
            Grid.SetColumn(guestMessageLabel, 0);
            Grid.SetColumnSpan(guestMessageLabel, 3);
            guestMessageLabel.SetBinding(VisualElement.IsVisibleProperty, "ShouldShowAddVehicleButton");
            guestMessageLabel.SetBinding(Label.TextProperty, "HomePageGuestMessage");
            vehicleModelAndNameStack.Children.Add(guestMessageLabel);

            // Vehicle model
            var vehicleModelLabel = new Label
            {
                Padding = new Thickness(10, 22, 10, 0),
                Margin = new Thickness(0, 0, 15, 0),
                AutomationId = "lblVehicleModel",
                FontSize = FontHelper.BodyText,
                InputTransparent = true,
                TextColor = ColorPalette.Gray,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(vehicleModelLabel, 0);
            Grid.SetColumn(vehicleModelLabel, 0);
            Grid.SetColumnSpan(vehicleModelLabel, 2);

            var modelYearSpan = new Span();
            modelYearSpan.SetBinding(Span.TextProperty, new Binding("CurrentGarageMember.ModelYear", converter: stringToAppSkuTitleCaseConverter));
            var modelSpan = new Span();
            modelSpan.SetBinding(Span.TextProperty, new Binding("CurrentGarageMember.Model", converter: stringToAppSkuTitleCaseConverter));
            var formattedModel = new FormattedString();
            formattedModel.Spans.Add(modelYearSpan);
            formattedModel.Spans.Add(new Span { Text = " " });
            formattedModel.Spans.Add(modelSpan);
            vehicleModelLabel.FormattedText = formattedModel;

            vehicleModelLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsIgnitionSecurityVisible"),
                Value = false,
                Setters = { new Setter { Property = Grid.ColumnSpanProperty, Value = 3 } }
            });
            vehicleModelAndNameStack.Children.Add(vehicleModelLabel);

            // Vehicle name
            var vehicleNameLabel = new Label
            {
                Padding = new Thickness(10, 0),
                Margin = new Thickness(0, 0, 15, 0),
                AutomationId = "lblVehicleName",
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)CustomFontFamily.Bold,
                FontSize = FontHelper.HomePageNicknameText,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(vehicleNameLabel, 1);
            Grid.SetColumn(vehicleNameLabel, 0);
            Grid.SetColumnSpan(vehicleNameLabel, 2);
            vehicleNameLabel.SetBinding(Label.TextProperty, "CurrentGarageMember.Name");
            vehicleNameLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsIgnitionSecurityVisible"),
                Value = false,
                Setters = { new Setter { Property = Grid.ColumnSpanProperty, Value = 3 } }
            });
            vehicleModelAndNameStack.Children.Add(vehicleNameLabel);

            // Ignition security
            var ignitionSecurityGrid = new Grid
            {
                Margin = new Thickness(0, 11, 15, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 7,
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 1 },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(ignitionSecurityGrid, 0);
            Grid.SetColumn(ignitionSecurityGrid, 1);
            Grid.SetRowSpan(ignitionSecurityGrid, 2);
            Grid.SetColumnSpan(ignitionSecurityGrid, 2);
            ignitionSecurityGrid.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
            {
                Converter = allTrueConverter,
                Bindings =
                {
                    new Binding("IsIgnitionSecurityVisible"),
                    new Binding("IsIgnitionSecurityShowButton")
                }
            });

            var separator = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorPalette.UnselectedRatingColor
            };
            Grid.SetRow(separator, 0);
            Grid.SetColumn(separator, 0);
            ignitionSecurityGrid.Children.Add(separator);

            var ignitionSecurityLabels = new StackLayout
            {
                Margin = new Thickness(5, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                AutomationId = "lblIgSecOnOff"
            };
            Grid.SetRow(ignitionSecurityLabels, 0);
            Grid.SetColumn(ignitionSecurityLabels, 1);

            ignitionSecurityLabels.Children.Add(new Label
            {
                Text = Translate("IgnitionText"),
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                TextTransform = TextTransform.Uppercase,
                Margin = new Thickness(0, 0, 0, 0)
            });
            ignitionSecurityLabels.Children.Add(new Label
            {
                Text = Translate("Security"),
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                TextTransform = TextTransform.Uppercase,
                Margin = new Thickness(0, -3, 0, 0)
            });

            var statusLabel = new Label
            {
                FontSize = FontHelper.BodyText,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                TextTransform = TextTransform.Uppercase,
                Margin = new Thickness(0, -3, 0, 0)
            };
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusText", source: HomeIgSecOnOffButton));
            ignitionSecurityLabels.Children.Add(statusLabel);

            ignitionSecurityGrid.Children.Add(ignitionSecurityLabels);

            Grid.SetRow(HomeIgSecOnOffButton, 0);
            Grid.SetColumn(HomeIgSecOnOffButton, 2);
            HomeIgSecOnOffButton.AutomationId = "HomeIgSecOnOffButton";
            HomeIgSecOnOffButton.VerticalOptions = LayoutOptions.Center;
            HomeIgSecOnOffButton.SetValue(IgnitionSecurityButton.IsImageFrameRoundedProperty, true);
            HomeIgSecOnOffButton.SetBinding(IgnitionSecurityButton.IsVehicleRemoteEligibleProperty, "IsRemoteEnabled");
            HomeIgSecOnOffButton.SetValue(IgnitionSecurityButton.IgnitionSecurityBadgeStyleProperty, IgnitionSecurityButton.IgnitionSecurityBadgeStyles.ExclamationMark);
            HomeIgSecOnOffButton.SetBinding(IgnitionSecurityButton.VehicleIgnitionSecurityStatusProperty, "VehicleIgnitionSecurityStatus");
            HomeIgSecOnOffButton.SetBinding(IgnitionSecurityButton.CommandProperty, "ShowIgnitionSecurityCommand");
            ignitionSecurityGrid.Children.Add(HomeIgSecOnOffButton);

            vehicleModelAndNameStack.Children.Add(ignitionSecurityGrid);

            // Generator power
            var generatorPowerButton = new GeneratorPowerButton
            {
                Margin = new Thickness(0, 0, 2, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(generatorPowerButton, 0);
            Grid.SetRowSpan(generatorPowerButton, 2);
            Grid.SetColumn(generatorPowerButton, 2);
            generatorPowerButton.SetBinding(GeneratorPowerButton.GeneratorProperty, "CurrentGarageMember");
            generatorPowerButton.SetBinding(GeneratorPowerButton.TappedCommandProperty, "ToggleGeneratorPowerCommand");
            vehicleModelAndNameStack.Children.Add(generatorPowerButton);

            topStack.Children.Add(vehicleModelAndNameStack);

            // Vehicle image
            var vehicleImageGrid = new Grid
            {
                Margin = new Thickness(0, -40, 0, 0),
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } }
            };
            vehicleImageGrid.Triggers.Add(new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("AppSku"),
                Value = "IND",
                Setters = { new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0, 25, 0, 0) } }
            });

            VehicleImage.SetValue(FFImageLoading.Forms.CachedImage.CacheTypeProperty, (FFImageLoading.Cache.CacheType?)FFImageLoading.Cache.CacheType.All);
            Grid.SetRow(VehicleImage, 0);
            VehicleImage.AutomationId = "VehicleImage";
            VehicleImage.HorizontalOptions = LayoutOptions.Center;
            VehicleImage.SetBinding(VisualElement.BackgroundColorProperty, "VehicleImageBackgroundColor");
            VehicleImage.SetBinding(VisualElement.ScaleProperty, "VehicleImageScale");
            VehicleImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "CurrentGarageMember.PrimaryImageUrl");
            VehicleImage.SetValue(FFImageLoading.Forms.CachedImage.LoadingDelayProperty, (int?)1);
            VehicleImage.SetBinding(FFImageLoading.Forms.CachedImage.ErrorPlaceholderProperty, "CurrentGarageMember.PlaceholderSilhouette");
            VehicleImage.SetBinding(FFImageLoading.Forms.CachedImage.LoadingPlaceholderProperty, "CurrentGarageMember.PlaceholderSilhouette");
            VehicleImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAnimation", converter: reverseBooleanConverter));
            VehicleImage.VerticalOptions = LayoutOptions.CenterAndExpand;
            var vehicleImageTap = new TapGestureRecognizer();
            vehicleImageTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowSelectedVehicleCommand");
            VehicleImage.GestureRecognizers.Add(vehicleImageTap);
            vehicleImageGrid.Children.Add(VehicleImage);

            var loadingAnimation = new AnimationView();
            Grid.SetRow(loadingAnimation, 0);
            loadingAnimation.SetValue(AnimationView.AnimationProperty, "LottieFiles/vehicleloading.json");
            loadingAnimation.SetValue(AnimationView.AutoPlayProperty, true);
            loadingAnimation.SetValue(AnimationView.CacheCompositionProperty, true);
            loadingAnimation.SetBinding(VisualElement.IsVisibleProperty, "ShowAnimation");
            loadingAnimation.SetValue(AnimationView.RepeatModeProperty, RepeatMode.Reverse);
            loadingAnimation.Scale = 1.2;
            vehicleImageGrid.Children.Add(loadingAnimation);

            // Add vehicle
            var addVehicleStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(addVehicleStack, 0);
            addVehicleStack.SetBinding(VisualElement.IsVisibleProperty, "ShouldShowAddVehicleButton");

            var addVehicleButton = new RoundButtonSecondary
            {
                HeightRequest = 74,
                HorizontalOptions = LayoutOptions.Center,
                ImageSource = "IconPlus.png",
                StyleId = "AddVehicleButton",
                WidthRequest = 74
            };
            addVehicleButton.SetBinding(Button.CommandProperty, "AddVehicleCommand");
            addVehicleStack.Children.Add(addVehicleButton);

            var addVehicleLabel = new Label
            {
                Margin = new Thickness(15, 10, 15, 0),
                FontFamily = (string)CustomFontFamily.Bolder,
                FontSize = FontHelper.Large,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = ColorPalette.PrimaryAppColor
            };
            addVehicleLabel.SetBinding(Label.TextProperty, new Binding("AddVehicleLabel", BindingMode.OneTime));
            addVehicleStack.Children.Add(addVehicleLabel);

            vehicleImageGrid.Children.Add(addVehicleStack);

            // Other vehicles alert marker
            var otherVehiclesAlert = new Xamarin.Forms.Shapes.Ellipse
            {
                Fill = ColorPalette.ActiveAlertRed,
                Margin = isAndroid ? new Thickness(43, 10, 0, 0) : new Thickness(43, 0, 0, 0),
                WidthRequest = 10,
                HeightRequest = 10,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            otherVehiclesAlert.SetBinding(VisualElement.IsVisibleProperty, "OtherVehiclesHaveActiveAlerts");
            Grid.SetRow(otherVehiclesAlert, 0);
            vehicleImageGrid.Children.Add(otherVehiclesAlert);

            // Switch vehicle
            var switchVehicleIcon = new SvgCachedImage
            {
                Margin = isAndroid ? new Thickness(15, 20, 0, 0) : new Thickness(15, 10, 0, 0),
                AutomationId = "SwitchVehicleIcon",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Scale = 1,
                Source = "IconHomePageVehicleSwitch.png",
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(switchVehicleIcon, 0);
            switchVehicleIcon.SetBinding(VisualElement.IsVisibleProperty, "ShouldShowAllVehiclesButton");
            var switchVehicleTap = new TapGestureRecognizer();
            switchVehicleTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowVehicleSelectionCommand");
            switchVehicleIcon.GestureRecognizers.Add(switchVehicleTap);
            vehicleImageGrid.Children.Add(switchVehicleIcon);

            topStack.Children.Add(vehicleImageGrid);

            // Telemetry status
            var telemetryStack = new StackLayout
            {
                Margin = new Thickness(5, 0, 0, 15),
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Spacing = 2
            };
            telemetryStack.SetBinding(VisualElement.IsVisibleProperty, "IsTelemetryEnabled");

            var refreshStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            var refreshTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            refreshTap.SetBinding(TapGestureRecognizer.CommandProperty, "RefreshTelemetryCommand");
            refreshStack.GestureRecognizers.Add(refreshTap);

            var timestampLabel = new Label
            {
                Margin = new Thickness(10, 0, 5, 0),
                FontSize = FontHelper.Micro,
                TextColor = ColorPalette.TextGray
            };
            timestampLabel.SetBinding(Label.TextProperty, "TimestampText");
            refreshStack.Children.Add(timestampLabel);

            var syncIcon = new Image
            {
                HeightRequest = 12,
                HorizontalOptions = LayoutOptions.Start,
                Source = "IconSync.png",
                WidthRequest = 12
            };
            syncIcon.SetBinding(VisualElement.IsVisibleProperty, "IsDisplayRefresh");
            syncIcon.Triggers.Add(new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsWakeIconVisible"),
                Value = true,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });
            refreshStack.Children.Add(syncIcon);

            var refreshIndicator = new ActivityIndicator
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Scale = isAndroid ? 0.7 : isIOS ? 1 : 0
            };
            Grid.SetColumn(refreshIndicator, 1);
            refreshIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRefreshing");
            refreshIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsRefreshing");
            refreshStack.Children.Add(refreshIndicator);

            telemetryStack.Children.Add(refreshStack);

            var wakeStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            wakeStack.SetBinding(VisualElement.IsVisibleProperty, "IsWakeIconVisible");
            var wakeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            wakeTap.SetBinding(TapGestureRecognizer.CommandProperty, "WakeCommand");
            wakeStack.GestureRecognizers.Add(wakeTap);

            var wakeIcon = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20,
                Source = "IconWakeBlack.png"
            };
            wakeIcon.SetBinding(VisualElement.OpacityProperty, "WakeIconOpacity");
            wakeStack.Children.Add(wakeIcon);

            var wakeLabel = new Label();
            wakeLabel.SetBinding(Label.TextProperty, "WakeText");
            wakeStack.Children.Add(wakeLabel);

            telemetryStack.Children.Add(wakeStack);

            topStack.Children.Add(telemetryStack);

            contentGrid.Children.Add(topStack);

            // Gauges
            Grid.SetRow(gauges, 1);
            gauges.Margin = new Thickness(0, -12, 0, 0);
            gauges.VerticalOptions = LayoutOptions.Start;
            gauges.SetBinding(GaugesView.GaugeConfigurationProperty, new Binding("GaugeConfiguration", BindingMode.OneWay));
            gauges.SetBinding(GaugesView.GaugeTappedCommandProperty, "GaugeTappedCommand");
            gauges.SetBinding(GaugesView.MoreButtonTappedCommandProperty, "MoreGaugeTappedCommand");
            gauges.SetBinding(VisualElement.IsVisibleProperty, "IsTelemetryEnabled");
            contentGrid.Children.Add(gauges);

            // Cards
            var cardsView = new SwipeCardsView
            {
                Padding = new Thickness(0, 10, 0, 5),
                ItemTemplate = homePageCardTemplateSelector,
                MinimumHeightRequest = 150
            };
            Grid.SetRow(cardsView, 2);
            cardsView.SetValue(SwipeCardsView.ItemSpacingProperty, 2d);
            cardsView.SetBinding(SwipeCardsView.ItemsSourceProperty, "HomePageCards");
            contentGrid.Children.Add(cardsView);

            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }
    }
}
