/*
 * Builds the garage tab page entirely in code and binds every part to GarageHomePageModel, which
 * becomes the page's BindingContext. CreateContent assembles a pull-to-refresh scroll view
 * containing an alert banner, a vehicle selector, a segment header, an options table and a
 * maintenance control. OptionRow turns model property names into bindings on each ListRowView.
 * While the page is showing, a display-change subscription discards and rebuilds the whole content
 * tree; it is added in OnPageAppearing and removed in OnDisappearing. UpdateToolbar builds the
 * navigation title view only on the first appearance.
 */
using System;
using System.Reactive.Linq;
using FFImageLoading.Svg.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Garage;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Markup;
using System.Collections.Generic;
using Prism.Common;
using StringExtensions = DalleVik.Portable.StringExtensions;

namespace DalleVik.Portable.Pages
{
	public class GarageHomePage : PageBase
	{
		/// <summary>
		/// Holds the title-view grid built by UpdateToolbar. The setter raises PropertyChanged only
		/// when a different instance is assigned, so assigning the same grid again notifies nobody.
		/// </summary>
		public Grid TitleViewContainer
		{
			get => titleViewContainer;
			private set
			{
				if (Equals(this.titleViewContainer, value))
					return;
				this.titleViewContainer = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// For the IND SKU this is the lowercased Bike string; every other SKU gets
		/// VehicleLowercase. It is formatted into several option-row titles before they are
		/// title-cased.
		/// </summary>
		public string VehicleType => AppConfig.AppSku == AppSku.IND ? StringResources.Bike.ToLower() : StringResources.VehicleLowercase;

		private readonly GarageHomePageModel pageModel;
		/// <summary>
		/// Starts true in the constructor and is cleared after the first appearance, so the toolbar
		/// is built once per page instance.
		/// </summary>
		private Boolean isFirstAppearing;
		private Grid titleViewContainer;

		public GarageHomePage(GarageHomePageModel pageModel)
		{
			isFirstAppearing = true;

			// The pageModel field must be assigned before CreateContent runs, because content
			// building reads commands straight from it (for example
			// ShowOffBrandVehicleListPageCommand). Setting BindingContext here also gives every
			// path-only binding made during construction the model as its source.
			BindingContext = this.pageModel = pageModel;
			AutomationId = "tabGarage";

			// Keeps iOS content inside the safe area so it stays clear of the notch and home
			// indicator.
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
			Content = CreateContent();
		}

		/// <summary>
		/// The model is notified before the base handler runs. The display handler is attached on
		/// each appearance and detached in OnDisappearing, so rotation rebuilds happen only while
		/// the page is visible.
		/// </summary>
		protected override void OnPageAppearing()
		{
			pageModel?.OnAppearing();
			base.OnPageAppearing();
			DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
			// The back button is hidden and the custom title view is built only on the first
			// appearance; later appearances reuse the existing title view.
			if (isFirstAppearing)
			{
				NavigationPage.SetHasBackButton(this, false);
				UpdateToolbar();
				isFirstAppearing = false;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			pageModel?.OnDisappearing();
			DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
		}

		/// <summary>
		/// Replaces the entire content tree whenever display info changes, such as on rotation.
		/// This matters because CreatePageContent reads the orientation and the main page width
		/// only when it builds the header. The selected segment survives the rebuild because it
		/// lives in the model's CurrentTab.
		/// </summary>
		private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
		{
			Content = CreateContent();
		}

		/// <summary>
		/// True only for a phone in landscape; tablets and any portrait orientation give false.
		/// </summary>
		private Boolean IsLandscapeAndPhone() =>
			DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape &&
			DeviceInfo.Idiom == DeviceIdiom.Phone;

		/// <summary>
		/// The refresh view's spinner follows IsLoading, and a pull gesture runs RefreshCommand.
		/// This gives the model one place to start a reload and end the spinner.
		/// </summary>
		private RefreshView CreateContent()
		{
			var refreshView = new RefreshView();
			refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(GarageHomePageModel.IsLoading));
			refreshView.SetBinding(RefreshView.CommandProperty, nameof(GarageHomePageModel.RefreshCommand));
			// The chained assignment in the initializer sets both the scroll view's background and
			// the page's own BackgroundColor to LightGray.
			var scrollView = new ScrollView
			{
				BackgroundColor = BackgroundColor = ColorPalette.LightGray,
				Content = CreatePageContent()
			};
			refreshView.Content = scrollView;
			return refreshView;
		}

		/// <summary>
		/// Stacks the sections top to bottom with zero spacing: alert banner, vehicle selector,
		/// segment header, options table, maintenance control. The children's order in the list is
		/// their order on screen.
		/// </summary>
		private StackLayout CreatePageContent()
		{

			var segmentControl = new SegmentControl(segmentHeight: 44, hasRoundedCorners: false)
			{
				TintColor = ColorPalette.PrimaryAppColor,
				Margin = new Thickness(15, 0),
				FontSize = FontHelper.DeviceWidthSmall,
				SegmentsList = new List<string>
				{
					StringResources.GaragePageInfoTab,
					StringResources.GarageHomePageMaintenanceListViewItem
				}
			};

			// The selected segment index is converted to and from CurrentTab by
			// EnumToIntConverter. The order of SegmentsList must therefore match the integer
			// values of GaragePageSegment.
			segmentControl.SetBinding(SegmentControl.SelectedSegmentProperty, nameof(GarageHomePageModel.CurrentTab),
				converter: new EnumToIntConverter<GaragePageSegment>());


			// A 24×24 circle with CornerRadius 12 draws a round red badge, with a count label
			// centred over it. The literal Text and IsVisible values are overwritten once the
			// bindings to the count and HasBulletinOrDiagnosticCodes resolve.
			var diagnosticCodeIcon = new Grid
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 8, 20, 0),
				IsVisible = true,
				Children =
				{
					new Frame
					{
						BackgroundColor = ColorPalette.VehicleNotificationRed,
						HeightRequest = 24,
						WidthRequest = 24,
						CornerRadius = 12,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						Padding = 0,
						HasShadow = false,
					},

					new Label
					{
						Text = "4",
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center,
						TextColor = ColorPalette.White,
						FontSize = 12,
						FontAttributes = FontAttributes.Bold
					}.Bind(Label.TextProperty, nameof(GarageHomePageModel.ActiveBulletinAndNotDismissedDiagnosticCodesCount))
				}
			}.Bind(IsVisibleProperty, nameof(GarageHomePageModel.HasBulletinOrDiagnosticCodes));

			// The grid has no row or column definitions, so the segment control and the badge
			// share one cell. The badge's Start/End options and its margin pin it to the top-right
			// corner above the segment control.
			var headerView = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				Children =
				{
					segmentControl,
					diagnosticCodeIcon
				}
			};
			// In phone landscape the header is centred and fixed to the main page width as
			// measured at build time. That captured value is why the content is rebuilt when the
			// display changes.
			if (IsLandscapeAndPhone())
			{
				headerView.HorizontalOptions = LayoutOptions.Center;
				headerView.MinimumWidthRequest = Application.Current.MainPage.Width;
				headerView.WidthRequest = Application.Current.MainPage.Width;
			}

			// The tile's BindingContext becomes the selected garage member, so its internal
			// bindings resolve against that member. ShowDebugBG therefore needs a relative source
			// instead of the tile's own context.
			var garageTile = new VehicleCarouselItem()
				.Bind(BindableObject.BindingContextProperty, nameof(GarageHomePageModel.SelectedGarageMember))
				.Bind(VehicleCarouselItem.ShowDebugBGProperty, nameof(GarageHomePageModel.ShowDebugBG), source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(GarageHomePageModel), 0));

			var offBrandVehicleIcon = new Image()
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Source = "IconOffbrand.png",
				Margin = new Thickness(10, 10, 0, 0)
			};

			// The tap command is taken from the model once, when the content is built, rather than
			// bound. A rebuild picks up whatever command instance the model holds at that moment.
			offBrandVehicleIcon
				.GestureRecognizers
				.Add(new TapGestureRecognizer
				{
					NumberOfTapsRequired = 1,
					Command = pageModel.ShowOffBrandVehicleListPageCommand
				});

			offBrandVehicleIcon
				.Bind(IsVisibleProperty, nameof(GarageHomePageModel.ShouldShowOffBrandVehicleOption));

			// Every child added below has no row or column, so all of them overlap in one cell.
			// Later children draw above earlier ones.
			var vehicleSelectorGrid = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
			};

			SvgCachedImage vehicleSwitcherIcon = new SvgCachedImage
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = 42,
				WidthRequest = 42,
				Margin = new Thickness(15, 15, 0, 0),
				AutomationId = "SwitchVehicleIcon",
				Source = "IconHomePageVehicleSwitch.png"
			};

			// The margin puts the dot at x 43–53 and y 16–26. That area lies inside the
			// upper-right part of the 42×42 switcher icon, which spans x 15–57 and y 15–57 after
			// its own 15,15 margin.
			var redDot = new Ellipse
			{
				Fill = ColorPalette.ActiveAlertRed,
				HeightRequest = 10,
				WidthRequest = 10,
				Margin = new Thickness(43, 16, 0, 0),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
			};

			redDot.Bind(IsVisibleProperty, nameof(GarageHomePageModel.OtherVehiclesHaveActiveAlerts));

			var vehicleSwitcherTapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };

			vehicleSwitcherIcon.Bind(IsVisibleProperty, nameof(GarageHomePageModel.IsVehicleSelected));

			// The command is bound with an explicit pageModel source, so it does not depend on the
			// gesture recognizer inheriting a BindingContext.
			vehicleSwitcherTapGesture
				.Bind(TapGestureRecognizer.CommandProperty, nameof(GarageHomePageModel.NavigateToGarageList),
					source: pageModel);
			vehicleSwitcherIcon.GestureRecognizers.Add(vehicleSwitcherTapGesture);
			
			vehicleSelectorGrid.Children.Add(garageTile);
			vehicleSelectorGrid.Children.Add(redDot);
			vehicleSelectorGrid.Children.Add(vehicleSwitcherIcon);
			vehicleSelectorGrid.Children.Add(offBrandVehicleIcon);
			// RaiseChild moves the off-brand icon to the top of the children added so far. The
			// add-a-vehicle view added on the next line is placed above it.
			vehicleSelectorGrid.RaiseChild(offBrandVehicleIcon);
			vehicleSelectorGrid.Children.Add(CreateAddAVehicleView());

			var maintenanceCarousel = new GarageMaintenanceTabControl()
			{
				Margin = new Thickness(0, 15, 0, 0)
			};
			// Binding the control's BindingContext to the page's BindingContext, with the page as
			// source, keeps the control on the same model even if the page's context is replaced.
			maintenanceCarousel.SetBinding(BindingContextProperty,
				new Binding(nameof(BindingContext), source: this));

			return new StackLayout
			{
				BackgroundColor = ColorPalette.LightGray,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0,
				Children =
				{
					AddActiveAlertBanner(),
					vehicleSelectorGrid,
					headerView,
					CreateOptionsTable(),
					maintenanceCarousel
				}
			};
		}

		/// <summary>
		/// Builds the placeholder shown in the vehicle selector cell. Its visibility depends on
		/// SelectedGarageMember through NullToBoolConverter.
		/// </summary>
		private View CreateAddAVehicleView()
		{
			// TranslationY moves the silhouette down 10 units after layout, without changing the
			// space it takes. The button and label stack in the same grid cell and are drawn over
			// it.
			var bikeSilhouetteImage = new Image
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TranslationY = 10.0,
				Margin = new Thickness(10, 2),
				Source = "VehicleSilhouetteGrayOutline.png"
			};

			var addVehicleButton = new RoundButtonSecondary
			{
				AutomationId = "btnAddVehicle",
				StyleId = "AddVehicleButton",
				ImageSource = "IconPlus.png",
				Command = pageModel.AddVehicleCommand,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 74,
				HeightRequest = 74,
				Margin = new Thickness(0, 0, 0, 10),
			};

			var addVehicleLabel = new Label
			{
				AutomationId = "lblAddVehicle",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Text = CreateAddLabelText(),
				FontFamily = CustomFontFamily.Bolder,
				TextColor = ColorPalette.PrimaryAppColor,
				FontSize = FontHelper.Large,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(15, 0, 15, 0),
			};

			var bikeAddVehicleStackView = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = { addVehicleButton, addVehicleLabel }
			};

			// The single row and single column make the silhouette and the button stack overlap,
			// centred in one cell.
			var bikeAddVehicleContainerView = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					bikeSilhouetteImage,
					bikeAddVehicleStackView
				},
				RowDefinitions = { new RowDefinition() },
				ColumnDefinitions = { new ColumnDefinition() }
			};

			bikeAddVehicleContainerView.Bind(IsVisibleProperty, nameof(GarageHomePageModel.SelectedGarageMember),
				converter: new NullToBoolConverter());

			return bikeAddVehicleContainerView;
		}

		/// <summary>
		/// Fills HomePageAddVehicleLabel with a noun that depends on the SKU. IND uses Bike and SLG
		/// uses Slingshot, and both results are uppercased. ORV uses VehicleOrConnectedDevice and
		/// keeps its casing. Any other SKU gets an empty string, leaving the label blank.
		/// </summary>
		private String CreateAddLabelText()
		{
			switch (AppConfig.AppSku)
			{
				case AppSku.IND:
					return string.Format(StringResources.HomePageAddVehicleLabel, StringResources.Bike).ToUpper();
				case AppSku.ORV:
					return string.Format(StringResources.HomePageAddVehicleLabel,
						StringResources.VehicleOrConnectedDevice);
				case AppSku.SLG:
					return string.Format(StringResources.HomePageAddVehicleLabel, StringResources.Slingshot)
						.ToUpper();
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// Adds option rows in a fixed order under a top border line. Each row can hide itself
		/// through its own visibility path, and the whole table shows only while CurrentTab is
		/// Info.
		/// </summary>
		private StackLayout CreateOptionsTable()
		{
			// When the area feature is disabled, the youth row is titled as safety settings; when
			// it is enabled, it is titled as vehicle settings.
			var showHideTitle = !pageModel.FeatureService.IsAreaFeatureEnabled()
				? StringResources.GarageHomePageYouthListViewItemSafetySettings
				: StringResources.GarageHomePageYouthListViewItemVehicleSettings;
			var highlightedRowStackLayout = new StackLayout
			{
				BackgroundColor = ColorPalette.White,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 10, 0, 0),
				Spacing = 0
			};
			highlightedRowStackLayout
				.Children
				.Add(new BorderLine());

			highlightedRowStackLayout
				.Children
				.Add(OptionRow(showHideTitle,
					"btnVehicleYouth",
					nameof(GarageHomePageModel.ShowVehicleSettingsPageCommand),
					isVisible: nameof(GarageHomePageModel.IsSelectedVehicleYouth)));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.DetailsText,
					"btnVin",
					nameof(GarageHomePageModel.EditVehicleCommand),
					nameof(GarageHomePageModel.SelectedVehicleVIN)));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageRideCommandPlus,
					"btnRideCommandPlus",
					nameof(GarageHomePageModel.ShowRideCommandPlusActivationPageCommand),
					nameof(GarageHomePageModel.RideCommandPlusDetails),
					isVisible: nameof(GarageHomePageModel.IsRideCommandPlusVisible)));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.RideCommandPlus,
					"btnVehicleDataAndLoc",
					nameof(GarageHomePageModel.ShowRideCommandPlusActivationPageCommand),
					isVisible: nameof(GarageHomePageModel.IsVehicleDataAndLocationOptionVisible)));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageRideCommandPlus,
					"btnRideCommandPlus",
					nameof(GarageHomePageModel.RideCommandPlusSubscriptionCommand),
					nameof(GarageHomePageModel.SubscriptionStatus),
					isVisible: nameof(GarageHomePageModel.IsOwnersControlsOptionVisible),
					isTappable: "RCPlusHeaderTappable"));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringExtensions.ToTitleCase(string.Format(StringResources.GarageHomePageOwnerControlsListViewItem, VehicleType)),
					"btnOwnerControls",
					nameof(GarageHomePageModel.ShowOwnerControlsPageCommand),
					isVisible: nameof(GarageHomePageModel.IsVehicleSettingsVisible),
					isLocked: true,
					isGrouped: true,
					shouldIndentDivider: true));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringExtensions.ToTitleCase(string.Format(StringResources.GarageRowVehicleHealth,
						VehicleType)),
					"btnVehicleHealth",
					nameof(GarageHomePageModel.NavigateToVehicleHealthCommand),
					isVisible: nameof(GarageHomePageModel.IsVehicleHealthVisible),
					isLocked: false,
					isGrouped: true,
					shouldIndentDivider: true));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageCheckInContacts,
					"btnCheckInContacts",
					nameof(GarageHomePageModel.ShowCheckInContactsCommand),
					nameof(GarageHomePageModel.CheckInContactDetails),
					isVisible: nameof(GarageHomePageModel.IsCheckInContactsVisible),
					hasColorIndicator: "HasTitleIndicator",
					hasDetailTextColor: "HasUnverifiedCheckInContact",
					isGrouped: true,
					shouldIndentDivider: true));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.SubscriptionText,
					"btnSubscription",
					nameof(GarageHomePageModel.ShowSubscriptionPageCommand),
					nameof(GarageHomePageModel.SubscriptionExpirationDetails),
					isVisible: nameof(GarageHomePageModel.IsSubscriptionVisible),
					hasColorIndicator: nameof(GarageHomePageModel.HasSubscriptionExpiringIndicator),
					isGrouped: true));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageWarrantyListViewItem,
					"btnVehicleWarranty",
					nameof(GarageHomePageModel.ShowVehicleWarrantyPageCommand),
					nameof(GarageHomePageModel.WarrantyExpiration)));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageExtendedWarrantyListViewItem,
					"btnVehicleExtendedWarranty",
					nameof(GarageHomePageModel.ShowVehicleExtendedWarrantyPageCommand),
					nameof(GarageHomePageModel.ExtendedWarrantyLearnMore),
					isVisible: "ShouldShowExtendedWarrantyOption"));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageVehicleSpecsListViewItem,
					"btnSpecs",
					nameof(GarageHomePageModel.ShowVehicleSpecsPageCommand),
					isVisible: "ShouldShowVehicleSpecOption"));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageDealerListViewTitle,
					"btnListviewDealers",
					nameof(GarageHomePageModel.ViewAllDealersCommand)));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageOwnersManualListViewItem,
					"btnOwnersManual",
					nameof(GarageHomePageModel.NavigateToOwnersManual),
					icon: "IconExitApp.png",
					isVisible: "HasOwnersManualUrl"));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageErrorCodeLookupListViewItem,
					"btnVehicleErrorCodeLookup",
					nameof(GarageHomePageModel.ShowVehicleErrorCodeLookupPageCommand),
					isVisible: nameof(GarageHomePageModel.IsSelectedVehiclePolaris)));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringExtensions.ToTitleCase(string.Format(StringResources.GarageHomePageVehicleHelpListViewItem, VehicleType)),
					"btnVehicleHelp",
					nameof(GarageHomePageModel.NavigateToVehicleHelp),
					icon: "IconExitApp.png",
					isVisible: "HasVehicleHelpUrl"));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageRecommendedMaintenanceListViewItem,
					"btnRecommendedMaintenance",
					nameof(GarageHomePageModel.NavigateToRecommendedMaintenance),
					icon: "IconExitApp.png",
					isVisible: "HasRecommendedMaintenanceUrl"));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePageMaintenanceSuppliesListViewItem,
					"btnMaintenanceSupplies",
					nameof(GarageHomePageModel.NavigateToMaintenanceSupplies),
					icon: "IconExitApp.png",
					isVisible: "HasMaintenanceSuppliesUrl"));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.GarageHomePagePartsCatalogListViewItem,
					"btnPartsCatalog",
					nameof(GarageHomePageModel.NavigateToPartsCatalog),
					icon: "IconExitApp.png",
					isVisible: "HasPartsCatalogUrl",
					isLast: "ShouldNotShowSpeedLimitAccessoryOption"));
			highlightedRowStackLayout
				.Children
				.Add(OptionRow(StringResources.AddSpeedLimitAccessory,
					"btnAddAccessory",
					nameof(GarageHomePageModel.AddSpeedLimitAccessoryCommand),
					isVisible: "ShouldShowSpeedLimitAccessoryOption",
					isLast: "ShouldShowSpeedLimitAccessoryOption"));

			// The converter returns true only when the segment is Info, so switching to the other
			// segment hides every row at once.
			highlightedRowStackLayout.Bind(
				isVisibleProperty: nameof(GarageHomePageModel.CurrentTab),
				converter: new SourceToTargetTypeConverter<GaragePageSegment, Boolean>(
					seg => seg == GaragePageSegment.Info)
			);

			return highlightedRowStackLayout;
		}


		/// <summary>
		/// Apart from title and styleId, each string parameter is a binding path, and a null path
		/// skips that binding. The Boolean parameters are fixed values. By default a row shows a
		/// chevron and no lock.
		/// </summary>
		private View OptionRow(string title,
			string styleId,
			string command,
			string details = null,
			string icon = null,
			string isVisible = null,
			string isLast = null,
			Boolean isLocked = false,
			string isTappable = null,
			string hasColorIndicator = null,
			string hasDetailTextColor = null,
			Boolean isGrouped = false,
			Boolean shouldIndentDivider = false)
		{
			// isGrouped and shouldIndentDivider are passed straight to the ListRowView
			// constructor.
			var rowView = new ListRowView(title, isGrouped, shouldIndentDivider) { StyleId = styleId };

			rowView.TitleLabel.FontSize = FontHelper.BodyText;
			rowView.TitleLabel.Opacity = 1.0;
			rowView.TitleLabel.FontFamily = CustomFontFamily.DefaultLabel;
			rowView.TitleLabel.TextColor = ColorPalette.Black;

			rowView.DetailsLabel.FontSize = FontHelper.BodyText;
			rowView.DetailsLabel.Opacity = 1.0;
			rowView.DetailsLabel.FontFamily = CustomFontFamily.DefaultLabel;
			rowView.DetailsLabel.TextColor = ColorPalette.TextGray;

			rowView.DisplayLock = isLocked;
			rowView.DisplayChevron = true;

			if (String.IsNullOrEmpty(isTappable) == false)
			{
				// Replaces the fixed chevron value set above with a binding. An empty or null path
				// leaves the chevron always shown.
				rowView.Bind(ListRowView.DisplayChevronProperty, isTappable);
			}

			if (String.IsNullOrEmpty(command) == false)
			{
				// The command is bound by path, so a model that later replaces its command
				// instance updates the row.
				rowView.Bind(ListRowViewBase.CommandProperty, command);
			}

			if (hasColorIndicator != null)
			{
				// A true value shows a yellow title indicator; false shows transparent, which
				// leaves nothing visible.
				rowView.Bind(ListRowViewBase.TitleColorIndicatorProperty, hasColorIndicator,
					converter: new BoolToColorIndicatorConverter()
					{
						TrueColorIndicatorValue = ColorPalette.VehicleNotificationYellow,
						FalseColorIndicatorValue = ColorPalette.Transparent
					});
			}

			if (icon != null)
			{
				rowView.Icon.ColorableImageSource = new ColorableImageSource(icon);
				rowView.Icon.TintColor = ColorPalette.IconGray;
				// A request of -1 clears any explicit size, so the icon's size comes from the
				// image itself.
				rowView.Icon.HeightRequest = -1;
				rowView.Icon.WidthRequest = -1;
			}

			if (isVisible != null)
			{
				rowView.Bind(isVisibleProperty: isVisible);
			}

			if (hasDetailTextColor != null)
			{
				// A true value turns the detail text yellow; false keeps it TextGray.
				rowView.Bind(ListRowView.DetailsTextColorProperty,
					hasDetailTextColor,
					converter: new BoolToColorIndicatorConverter()
					{
						TrueColorIndicatorValue = ColorPalette.VehicleNotificationYellow,
						FalseColorIndicatorValue = ColorPalette.TextGray
					});

				// The trigger's Binding has no source, so it reads the same path from the
				// DetailsLabel's inherited context. It makes the detail text bold exactly when the
				// value equals true, which pairs bold text with the yellow colour set above.
				var yellowTextTrigger = new DataTrigger(typeof(Label))
				{
					Value = true,
					Binding = new Binding()
					{
						Path = hasDetailTextColor
					}
				};

				var setYellowText = new Setter
				{
					Property = Label.FontAttributesProperty, Value = FontAttributes.Bold
				};

				yellowTextTrigger.Setters.Clear();
				yellowTextTrigger.Setters.Add(setYellowText);
				rowView.DetailsLabel.Triggers.Add(yellowTextTrigger);
			}

			if (details != null)
			{
				rowView.Bind(ListRowView.DetailsTextProperty, details);

			}

			if (isLast != null)
			{
				rowView.Bind(ListRowViewBase.IsLastRowProperty, isLast);
			}

			return rowView;
		}

		private ActiveAlertBannerView AddActiveAlertBanner()
		{
			// The banner is resolved from AppIoC rather than constructed here, so its dependencies
			// come from the container. Each content rebuild resolves it again.
			var activeAlertBannerView = AppIoC.Resolve<ActiveAlertBannerView>();
			activeAlertBannerView.HorizontalOptions = LayoutOptions.FillAndExpand;
			activeAlertBannerView.VerticalOptions = LayoutOptions.Start;
			return activeAlertBannerView;
		}

		private void UpdateToolbar()
		{
			// Column 0 is a star column and columns 1–3 size to their content. Children.Add takes
			// left, right, top, bottom with exclusive right edges, so (0, 4, 0, 1) spans all four
			// columns and (2, 3, 0, 1) occupies only column 2.
			TitleViewContainer = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection()
				{
					new ColumnDefinition {Width = GridLength.Star},
					new ColumnDefinition {Width = GridLength.Auto},
					new ColumnDefinition {Width = GridLength.Auto},
					new ColumnDefinition {Width = GridLength.Auto}
				},
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition {Height = GridLength.Auto}
				},
			};

			// Title
			var titleLabel = new Label
			{
				Text = StringExtensions.SkuCasing(StringResources.GarageTabTitle),
				TextColor = ColorPalette.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = FontHelper.TitleText,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = Device.RuntimePlatform == Device.iOS ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand
			};
			// The title spans every column and is centred on iOS. Elsewhere it starts from the
			// left, and buttons placed later draw over its trailing area.
			TitleViewContainer.Children.Add(titleLabel, 0, 4, 0, 1);

			// Add Button
			var addVehicleButton = new ImageButton
			{
				Margin = new Thickness(4, 0, 4, 0),
				BackgroundColor = Color.Transparent,
				AutomationId = "btnAddVehicle",
				MinimumWidthRequest = 24,
				Source = "IconToolbarPlus.png",
				Command = pageModel.AddVehicleCommand
			};

			addVehicleButton.Bind(isVisibleProperty: nameof(GarageHomePageModel.ShouldShowAddVehicle));


			TitleViewContainer.Children.Add(addVehicleButton, 2, 3, 0, 1);

			//Edit Button
			var editImageButton = new ImageButton
			{
				Margin = new Thickness(4, 0, 12, 0),
				BackgroundColor = Color.Transparent,
				AutomationId = "btnEdit",
				Source = "IconToolbarPencil.png",
				MinimumWidthRequest = 24,
				Command = pageModel.EditVehicleCommand
			};
			// The edit button is visible only while a garage member is selected, as decided by
			// ObjectHasValueConverter.
			editImageButton.Bind(isVisibleProperty: nameof(GarageHomePageModel.SelectedGarageMember),
				converter: new ObjectHasValueConverter());

			TitleViewContainer.Children.Add(editImageButton, 3, 4, 0, 1);

			// Back Button
			var backButton = new Button
			{
				BackgroundColor = Color.Transparent,
				Command = pageModel.BackButtonCommand,
				FontSize = FontHelper.Small,
				FontAttributes = FontAttributes.None,
				Text = StringResources.ToolbarItemBack.ToTitleCase()
			};

			// On iOS the back button always sits in column 0, to the left of the title.
			if (Device.RuntimePlatform == Device.iOS)
			{
				backButton.Padding = new Thickness(6, 0);
				backButton.HorizontalOptions = LayoutOptions.Start;
				TitleViewContainer.Children.Add(backButton, 0, 1, 0, 1);
			}
			else
			{
				backButton.WidthRequest = 46;
				backButton.HorizontalOptions = LayoutOptions.End;
				backButton.Padding = new Thickness(0);
				// Outside iOS the back button's column is chosen once, from the IsVisible values
				// of the two buttons at the moment the toolbar is built. If both are hidden it
				// takes column 3, the edit button's cell; otherwise it takes column 1. Later
				// visibility changes do not move it.
				if (addVehicleButton.IsVisible == false && editImageButton.IsVisible == false)
				{
					TitleViewContainer.Children.Add(backButton, 3, 4, 0, 1);
				}
				else
				{
					TitleViewContainer.Children.Add(backButton, 1, 2, 0, 1);
				}
			}

			// Assigns the grid as the navigation title view, replacing the default title bar
			// content.
			NavigationPage.SetTitleView(this, TitleViewContainer);
		}

		/// <summary>
		/// Picks a row template by item type: a MaintenanceReminder gets a MaintenanceReminderView
		/// and a VehicleNotification gets a MaintenanceServiceBulletinView. Both templates are
		/// built once in the constructor and reused for every item.
		/// </summary>
		private class GarageTabDataTemplateSelector : DataTemplateSelector
		{
			private readonly DataTemplate maintenanceReminderTemplate;
			private readonly DataTemplate serviceBulletinTemplate;

			public GarageTabDataTemplateSelector()
			{
				this.maintenanceReminderTemplate =
					new DataTemplate(() => new MaintenanceReminderView());
				this.serviceBulletinTemplate =
					new DataTemplate(() => new MaintenanceServiceBulletinView());
			}

			protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
			{
				if (item is MaintenanceReminder)
				{
					return maintenanceReminderTemplate;
				}

				if (item is VehicleNotification)
				{
					return serviceBulletinTemplate;
				}

				// Items of any other type get no template.
				return null;
			}
		}
	}
}
