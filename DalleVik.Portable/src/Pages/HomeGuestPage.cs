/*
 * Builds the home screen shown to a guest: an alert banner above a scrolling grid whose first row
 * overlays a hero image, a logo with a tagline, and login and sign-up buttons, followed by two
 * feature panels and a second pair of buttons. The constructor stores the device and localization
 * services before calling CreateContent, because CreateMainGrid reads the scaled screen height and
 * CreateLogoTaglineStack reads the current culture. Button commands are bound by property name, so
 * they resolve against the page's binding context. Each Create method returns a new view, so the
 * button grid can be built twice and placed in two rows.
 */
using System;
using DalleVik.Portable;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.Effects;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Pages
{
	public class HomeGuestPage : PageBase
	{
		public const int IconDetailsWidgetHeight = 232;
		public const int LineMargin = 20;
		public const int LogoHeightRequest = 105;
		public const int ViewButtonHeight = 52;
		public const int ViewPadding = 15;

		readonly DeviceInformationServiceBase deviceInformationService;
		readonly ILocalizationService localizationService;

		public HomeGuestPage(DeviceInformationServiceBase deviceInformationService, ILocalizationService localizationService, IFeatureService featureService)
		{
			AutomationId = nameof(HomeGuestPage);
			this.deviceInformationService = deviceInformationService;
			this.localizationService = localizationService;
			ShowLogo = featureService.IsMotorcycleEnabled();

			Title = StringResources.HomeTabTitle.SkuCasing();

			Content = CreateContent();
		}

		protected override void OnAppearing()
		{
			// Reports the screen name to Localytics each time the page appears.
			App.Localytics.TagScreen("GuestHome Page");
		}

		StackLayout CreateContent()
		{

			// The banner comes from the IoC container; its padding is set to zero so it sits flush
			// above the scroll view.
			var activeAlertBannerView = AppIoC.Resolve<ActiveAlertBannerView>();
			activeAlertBannerView.Padding = 0;

			var scrollView = new ScrollView
			{
				Content = CreateMainGrid(),
			};

			var mainStack = new StackLayout
			{
				BackgroundColor = ColorPalette.LightGray,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Spacing = 0
			};

			mainStack.Children.Add(activeAlertBannerView);
			mainStack.Children.Add(scrollView);

			return mainStack;
		}

		Grid CreateMainGrid()
		{
			var grid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			// The hero row takes 59% of the scaled screen height, e.g. a scaled height of 700
			// gives 413 units; Convert.ToInt32 rounds to the nearest integer.
			var topImageHeight = Convert.ToInt32(deviceInformationService.ScaledHeight() * 0.59);
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(topImageHeight) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IconDetailsWidgetHeight) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IconDetailsWidgetHeight) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			var borderLine = new BorderLine
			{
				Margin = LineMargin,
				VerticalOptions = LayoutOptions.Center,
			};

			var topImage = CreateTopImage();
			var logoTaglineStack = CreateLogoTaglineStack();
			var loginSignUpButtonsGrid = CreateLoginSignUpButtonsGrid();
			var trackRidesStack = CreateTrackRidesStack();
			var vehicleCareStack = CreateVehicleCareStack();
			var bottomLoginSignUpButtonsGrid = CreateLoginSignUpButtonsGrid();

			// All three views share row 0 and are layered in the order they are added, so the
			// image is drawn behind the logo and the buttons, which align to the bottom of the
			// row.
			grid.Children.Add(topImage, 0, 0);
			grid.Children.Add(logoTaglineStack, 0, 0);
			grid.Children.Add(loginSignUpButtonsGrid, 0, 0);

			grid.Children.Add(trackRidesStack, 0, 1);

			// The line spans rows 1 and 2, 232 + 232 = 464 units, and is centred vertically, so it
			// lands at 232, on the boundary between the two feature panels.
			grid.Children.Add(borderLine, 0, 1);
			Grid.SetRowSpan(borderLine, 2);

			grid.Children.Add(vehicleCareStack, 0, 2);

			grid.Children.Add(bottomLoginSignUpButtonsGrid, 0, 3);

			return grid;
		}

		Grid CreateLoginSignUpButtonsGrid()
		{
			var loginButton = new ButtonSecondary
			{
				Text = StringResources.GuestLoginButtonText,
			};

			var signUpButton = new ButtonPrimary
			{
				Text = StringResources.GuestSignUpButtonText,
			};

			loginButton.SetBinding(Button.CommandProperty, "LoginCommand");
			signUpButton.SetBinding(Button.CommandProperty, "SignUpCommand");

			var loginSignupGrid = new Grid
			{
				Margin = ViewPadding,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Padding = 10,
				RowSpacing = 0,
				ColumnSpacing = 15,
			};

			// Two equal star columns split the width evenly; sign-up goes in the left column and
			// login in the right.
			loginSignupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			loginSignupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			loginSignupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			loginSignupGrid.Children.Add(signUpButton, 0, 0);
			loginSignupGrid.Children.Add(loginButton, 1, 0);

			return loginSignupGrid;
		}

		StackLayout CreateLogoTaglineStack()
		{
			var stack = new StackLayout
			{
				Padding = ViewPadding,
			};

			var logo = new Image
			{
				Source = ImageSource.FromFile("RideCommandLogo.png"),
				HeightRequest = LogoHeightRequest,
			};

			stack.Children.Add(logo);

			// If the culture name is null, the page shows only the logo, with no tagline.
			var cultureInfo  = localizationService.GetCurrentCultureInfo();
			var locale = cultureInfo.Name;
			if (locale is null) return stack;

			locale = locale.ToLower();

			// After lowercasing, "en" or a name such as "en-gb" matches, so English cultures get
			// the tagline image and all other cultures get a localized text label.
			if (locale == "en" || locale.Contains("en-"))
			{
				var image = new Xamarin.Forms.Image
				{
					Source = ImageSource.FromFile("IndianTag.png"),
					VerticalOptions = LayoutOptions.Center
				};

				stack.Children.Add(image);
			}
			else
			{
				// For the SLG sku the tagline is uppercased at size 28 with no margin; otherwise
				// it is size 44, with a -10 top margin that pulls it up toward the logo.
				var label = new Label
				{
					Text = AppConfig.AppSku == AppSku.SLG ? StringResources.OnroadTagline.ToUpper() : StringResources.OnroadTagline,
					TextColor = Color.White,
					FontFamily = CustomFontFamily.Bolder,
					FontSize = AppConfig.AppSku == AppSku.SLG ? 28 : 44,
					HorizontalTextAlignment = TextAlignment.Center,
					Margin = AppConfig.AppSku == AppSku.SLG ? 0 : new Thickness(0, -10, 0, 0),
				};

				label.Effects.Add(new LabelDropShadowEffect
				{
					ShadowRadius = 3,
					ShadowOffsetY = 3,
					ShadowOpacity = 0.5f,
				});
				stack.Children.Add(label);
			}
			return stack;
		}

		Image CreateTopImage()
		{
			// Tablets use a separate hero image file; every other idiom uses the default image.
			var imageFileName = Device.Idiom == TargetIdiom.Tablet
				? "HomeGuestImageiPad.jpg"
				: "HomeGuestImage.jpg";
			return new Image
			{
				Source = imageFileName,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Aspect = Aspect.AspectFill,
			};
		}

		/// <summary>
		/// This panel always uses the blue tint, whatever the sku.
		/// </summary>
		IconLabelLabelStack CreateTrackRidesStack() => new IconLabelLabelStack
		{
			Icon =
			{
				ColorableImageSource = new ColorableImageSource("IconTrackedRide.png"),
				TintColor = Color.FromHex("#0070F0"),
			},
			TitleLabel =
			{
				Text = StringResources.HomeGuestPageTrackRidesTitle.ToUpper(),
			},
			DescriptionLabel =
			{
				FormattedText = StringResources.HomeGuestPageTrackRidesDescription.ToPrimaryColored(),
			},
		};


		IconLabelLabelStack CreateVehicleCareStack()
		{
			var colorableImageSource = new ColorableImageSource("IconMaintenance.png");
			// The default is the maintenance icon with a blue tint; the SLG sku swaps in a
			// different icon and the palette's red text colour.
			var tintColor = Color.FromHex("#0070F0");
			if (AppConfig.AppSku == AppSku.SLG)
			{
				colorableImageSource = new ColorableImageSource("IconConnectedVehicleRED.png");
				tintColor = Color.FromHex(ColorPalette.TextRedColorHex);
			}

			// Literal backslash-n sequences in the description resource are replaced with real
			// line breaks before the text is coloured.
			return new IconLabelLabelStack
			{
				Icon =
				{
					ColorableImageSource = colorableImageSource,
					TintColor = tintColor,
				},
				TitleLabel =
				{
					Text = StringResources.HomeGuestPageVehicleCareTitle.ToUpper(),
				},
				DescriptionLabel =
				{
					FormattedText = StringResources.HomeGuestPageVehicleCareDescription.Replace("\\n", "\n").ToPrimaryColored(),
				},
			};
		}
	}
}
