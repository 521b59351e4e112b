/*
 * Builds the tracker profile edit screen in code: an alert banner, a header with the rider's map
 * icon and nickname over a background image, and a table of color, nickname, phone and share-phone
 * rows. Every control binds explicitly to the injected page model, so values survive when the
 * layout is rebuilt. The page builds its content once in the constructor and rebuilds it whenever
 * the main display info changes while the page is showing. Header height and row heights switch
 * between two sizes depending on whether a phone is in landscape.
 */
using FFImageLoading.Forms;
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class TrackerProfileEditPage : PageBase, IEnableLogger
    {
        public const int PageMargin = 15;

        /// <summary>
        /// Row identifiers passed to CustomTableView.AddView along with each cell; the table built
        /// here uses the color, nickname, phone and share-phone ones.
        /// </summary>
        public static readonly string StyleIdColor = "btnColor";
        public static readonly string StyleIdCountry = "btnCountry";
        public static readonly string StyleIdFullName = "btnFullName";
        public static readonly string StyleIdIcon = "btnIcon";
        public static readonly string StyleIdNickname = "btnNickname";
        public static readonly string StyleIdPassword = "btnPassword";
        public static readonly string StyleIdPhone = "btnPhone";
        public static readonly string StyleIdPostalCode = "btnPostalCode";
        public static readonly string StyleIdSharePhone = "btnSharePhone";

        /// <summary>
        /// Supplies LargerDimension, which sets the header height as a fraction of the screen's
        /// longer side.
        /// </summary>
        private readonly DeviceInformationServiceBase display;
        private readonly TrackerProfileEditPageModel pageModel;

        public TrackerProfileEditPage(DeviceInformationServiceBase display, TrackerProfileEditPageModel pageModel)
        {
            // The page model must be assigned before SetPageContent runs, because the builders set
            // it as the BindingContext of each control.
            this.pageModel = pageModel;
            this.display = display;
            Title = StringResources.TrackerProfileEditPageTitle.SkuCasing();

            var profileToolbaritem = new DoneToolbarItem();
            // This binding resolves against the page's own BindingContext, unlike the controls
            // below, which are given pageModel directly.
            profileToolbaritem.SetBinding(MenuItem.CommandProperty, nameof(pageModel.SaveCommand));
            profileToolbaritem.AutomationId = "btnDone"; //mark it as an edit profile page to let detox easily find the done button
            ToolbarItems.Add(profileToolbaritem);

            BackgroundColor = ColorPalette.LightGray;

            // The content is built up front so the page has a layout before its first appearance;
            // later rebuilds come from the display-change handler.
            SetPageContent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The handler is added on appearing and removed on disappearing, so rotations while
            // the page is hidden don't rebuild it and the static event doesn't keep running it
            // after the page has gone.
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            pageModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
            pageModel.OnDisappearing();
        }

        /// <summary>
        /// Any display info change replaces the whole content tree with new controls; entered
        /// values carry over only through the bindings to pageModel.
        /// </summary>
        void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e) => SetPageContent();

        /// <summary>
        /// True only for phones in landscape; tablets in landscape get the portrait sizes.
        /// </summary>
        bool IsLandscapeAndPhone() => DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && DeviceInfo.Idiom == DeviceIdiom.Phone;

        private void SetPageContent()
        {
            // Both sections are built before being placed, and the order of Children below sets
            // the vertical order: banner, header, then table.
            var imageIconOnMap = CreateGroupRideIconOnMapGrid();

            var groupRideDetailsTableView = CreateGroupRideProfileTableView();

            Content = new ScrollView
            {
                BackgroundColor = ColorPalette.LightGray,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Padding = new Thickness(0, 0, 0, 30),
                    Children =
                    {
                        AddDataSignalBar(),
                        imageIconOnMap,
                        groupRideDetailsTableView
                    }
                }
            };
        }

        private Grid CreateGroupRideIconOnMapGrid()
        {
            var groupRideBackgroundImage = new Image
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.TrackerProfileBackground.jpg"),
                Aspect = Aspect.AspectFill,
                IsOpaque = true,
            };

            var groupRideIconOnMap = new Image
            {
                BindingContext = pageModel,
                WidthRequest = 34,
                HeightRequest = 34,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The icon's picture comes from the model's ImageIconColor property, so a change there
            // swaps the image without a rebuild.
            groupRideIconOnMap.SetBinding(Image.SourceProperty, nameof(pageModel.ImageIconColor));

            var nickNameLabel = new Label
            {
                BindingContext = pageModel,
                HorizontalOptions = LayoutOptions.Center,
                Text = string.Empty,
                FontSize = FontHelper.Micro,
                VerticalOptions = LayoutOptions.Start,
                TranslationY = -8
            };
            // The nickname is shown under the icon through a converter, and TranslationY of -8
            // pulls the label 8 units up toward the icon.
            nickNameLabel.SetBinding(Label.TextProperty, nameof(pageModel.NickName), converter: new TrackerNicknamePreviewConverter());

            var groupRideIconOnMapPlaceholder = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = 0,
                Children =
                {
                    groupRideIconOnMap,
                    nickNameLabel
                }
            };

            // The header takes a tenth of the longer screen side on a landscape phone and a fifth
            // elsewhere; if LargerDimension returns 800, that is 80 or 160.
            var groupRideIconOnMapContainerHeight = this.IsLandscapeAndPhone() ? display.LargerDimension() * .1 : display.LargerDimension() * .2;
            // A single-cell grid: the background image and the icon stack share cell 0,0, and
            // because the stack is added second it draws on top of the image.
            var groupRideIconOnMapContainer = new Grid
            {
                BackgroundColor = ColorPalette.ProfileBackgroundImageColor,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(groupRideIconOnMapContainerHeight, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    {groupRideBackgroundImage, 0,0},
                    {groupRideIconOnMapPlaceholder, 0,0},
                }
            };

            return groupRideIconOnMapContainer;
        }

        private CustomTableView CreateGroupRideProfileTableView()
        {
            var groupRideTableView = new CustomTableView
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BindingContext = pageModel
            };

            // Passed as the color cell's second constructor argument, it follows the same
            // landscape-phone switch as the header: 44 there, 88 otherwise.
            var rowHeight = IsLandscapeAndPhone() ? 44 : 88;
            var colorInputCell = new ProfileInputCell(40, rowHeight)
            {
                Title = StringResources.TrackerProfileEditPageSelectYourColorTitle,
                CellType = ProfileInputCellType.ColorGrid,
                FontSize = FontHelper.Small,
                BindingContext = pageModel,
                AutomationSuffix = "ColorPicker",
            };
            colorInputCell.Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());
            colorInputCell.SetBinding(ProfileInputCell.ColorProperty, nameof(pageModel.Color));

            var nicknameInputCell = new ProfileInputCell
            {
                Title = StringResources.TrackerProfileEditPageNicknameTitle,
                Placeholder = StringResources.TrackerProfileEditPageNicknamePlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = pageModel,
                AutomationSuffix = "Nickname"
            };
            nicknameInputCell.Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());
            // The nickname entry accepts at most 16 characters.
            nicknameInputCell.SetInputMaxLength(16);
            nicknameInputCell.SetBinding(ProfileInputCell.InputProperty, nameof(pageModel.NickName));

            var phoneInputCell = new ProfileInputCell
            {
                Title = StringResources.TrackerProfileEditPagePhoneTitle,
                Placeholder = StringResources.TrackerProfileEditPagePhonePlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                KeyboardType = Keyboard.Numeric,
                BindingContext = pageModel,
                AutomationSuffix = "PhoneNumber"
            };
            phoneInputCell.Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());
            phoneInputCell.SetBinding(ProfileInputCell.InputProperty, nameof(pageModel.Phone));

            var sharePhoneToggleCell = new ProfileInputCell(100)
            {
                Title = StringResources.TrackerProfileEditPageSharePhoneTitle,
                CellType = ProfileInputCellType.Switch,
                FontSize = FontHelper.Small,
                BindingContext = pageModel,
                AutomationSuffix = "SharePhoneNumber",
            };
            sharePhoneToggleCell.Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());
            sharePhoneToggleCell.SetBinding(ProfileInputCell.IsToggledProperty, nameof(pageModel.IsPhoneShared));

            // The color row is 44 high on a landscape phone and 90 (88 + 2) otherwise, matching
            // the rowHeight choice above plus two.
            if (IsLandscapeAndPhone())
            {
                groupRideTableView.AddView(colorInputCell, StyleIdColor, true, 44);
            }
            else
            {
                groupRideTableView.AddView(colorInputCell, StyleIdColor, true, 88 + 2);
            }

            // The order of the AddView calls is the order of the rows; the three rows below the
            // color picker stay at 44 in both orientations.
            groupRideTableView.AddView(nicknameInputCell, StyleIdNickname, true, 44);
            groupRideTableView.AddView(phoneInputCell, StyleIdPhone, true, 44);
            groupRideTableView.AddView(sharePhoneToggleCell, StyleIdSharePhone, true, 44);

            return groupRideTableView;
        }

        ActiveAlertBannerView AddDataSignalBar()
        {
            // The banner is resolved from the container on every rebuild and then sized to fill
            // the width at the top of the stack.
            var dataSignal = AppIoC.Resolve<ActiveAlertBannerView>();
            dataSignal.HorizontalOptions = LayoutOptions.FillAndExpand;
            dataSignal.VerticalOptions = LayoutOptions.Start;

            return dataSignal;
        }
    }
}
