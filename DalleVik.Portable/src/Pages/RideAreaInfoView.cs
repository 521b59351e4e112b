/*
 * Builds the summary panel for one ride area, with every element bound to the
 * RideAreaInfoViewModel that is passed in. The constructor sets that model as the binding context
 * and calls CreateContent once. It also listens for PropertyChanged and runs CreateContent again
 * whenever TrailSystem is set to a non-null value. CreateContent clears the panel and stacks three
 * rows: a title, a row holding a coloured badge, the type text and the vehicle icons made by
 * CreateVehiclePanel, and a details row with the season text and a class label.
 */
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Pages;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class RideAreaInfoView : StackLayout
    {
        private RideAreaInfoViewModel viewModel;

        public RideAreaInfoView(RideAreaInfoViewModel viewModel)
        {
            this.viewModel = viewModel;
            BindingContext = this.viewModel;
            // This handler is attached before the first build. When TrailSystem is set to null it
            // does nothing, so the panel keeps whatever it showed last.
            this.viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(this.viewModel.TrailSystem) && this.viewModel.TrailSystem != null)
                {
                    CreateContent();
                }
            };
            Spacing = 0;
            CreateContent();
        }

        /// <summary>
        /// Every call creates all of the controls again and replaces the old ones, so the
        /// constructor and each later TrailSystem change each produce one complete, new tree.
        /// </summary>
        private void CreateContent()
        {
            var titleView = new TopDrawerTitleView
            {
                MoreMenuVisible = false,
                SubtextVisible = false,
                BindingContext = viewModel,
                Margin = new Thickness(15, 15, 0, 5)
            };

            titleView.SetBinding(TopDrawerTitleView.TextProperty, nameof(viewModel.Name));

            var vehicleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0)
            };

            // The top margin of the badge text depends on the platform. LegacyFunctions.OnPlatform
            // chooses it from these three values.
            int topOffset = LegacyFunctions.OnPlatform(2, 0, 0);

            var difficultyLetter = new Label
            {
                TextColor = ColorPalette.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = FontHelper.Nano,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, topOffset, 0, 0)
            };

            difficultyLetter.BindingContext = viewModel;
            // The badge shows IsOpenText. Its background, bound below, is worked out from
            // TrailSystem by the same converter that the vehicle icons use.
            difficultyLetter.SetBinding(Label.TextProperty, nameof(viewModel.IsOpenText));

            var stackLayout = new StackLayout
            {
                Spacing = 0,
                MinimumWidthRequest = 35,
                Padding = new Thickness(5, 3, 5, 3),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children = { difficultyLetter }
            };

            stackLayout.BindingContext = viewModel;
            stackLayout.SetBinding(BackgroundColorProperty, nameof(viewModel.TrailSystem), converter: new TrailSystemTypeConverter());

            vehicleStack.Children.Add(stackLayout);

            var vehicleType = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.None,
                FontSize = FontHelper.Small
            };

            vehicleType.BindingContext = viewModel;
            vehicleType.SetBinding(Label.TextProperty, nameof(viewModel.TypeText));

            vehicleStack.Children.Add(vehicleType);

            var trailSystemVehicleTypeIcons = CreateVehiclePanel();
            vehicleStack.Children.Add(trailSystemVehicleTypeIcons);

            var detailsStack = new StackLayout
            {
                Padding = new Thickness(15, 5, 15, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var seasonText = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ColorPalette.Gray,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = FontHelper.Micro
            };

            seasonText.BindingContext = viewModel;
            seasonText.SetBinding(Label.TextProperty, nameof(viewModel.SeasonText));

            detailsStack.Children.Add(seasonText);

            var vehicleClassBadge = new Label
            {
                Text = StringResources.RideAreaInfoClassText,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ColorPalette.Gray,
                FontSize = FontHelper.Micro
            };

            vehicleClassBadge.BindingContext = viewModel;
            // The class label's text is a fixed resource string. Only its visibility follows the
            // model, through IsVisibleVehicleClassText.
            vehicleClassBadge.SetBinding(IsVisibleProperty, nameof(viewModel.IsVisibleVehicleClassText));

            detailsStack.Children.Add(vehicleClassBadge);

            // Clearing first means that a rebuild replaces the three rows. Without it, each
            // TrailSystem change would add another set of rows under the old ones.
            Children.Clear();
            Children.Add(titleView);
            Children.Add(vehicleStack);
            Children.Add(detailsStack);

            // The analytics tag is sent on every build, so it fires once at construction and again
            // on each non-null TrailSystem change.
            App.Localytics.TagScreen("Local Riding Info Summary");
        }

        /// <summary>
        /// The wrap panel's items come from TrailSystem.VehicleClasses. Its width is set so that a
        /// fixed number of icons fits on each row.
        /// </summary>
        private WrapPanel CreateVehiclePanel()
        {
            double iconWidth = (double) 22;
            double iconHeight = (double) 30;
            int selectedIconHeight = 18;
            // The 22 by 30 icon proportions are scaled to an 18-high icon, which gives 30 / 22 *
            // 18 ≈ 24.55. That value is then used as the width of each icon slot.
            double newHeight = (iconHeight / iconWidth) * selectedIconHeight;
            int spacing = 8;
            int maxIconsPerRow = 5;
            // On displays whose smaller side is 375 or less, the row holds 3 icons instead of 5.
            if (DeviceInformationServiceExtension.SmallerDimension(viewModel.Display) <= 375)
            {
                maxIconsPerRow = 3;
            }
            
            var iconDataTemplate = new DataTemplate(() =>
            {
                return new IconCell
                {
                    IconColor = Color.Black,
                    Padding = 0,
                    IconSize = selectedIconHeight,
                    TextAlignment = IconCellTextAlignment.None
                    
                };
            });
            // The "." path binds each item itself, which is one entry of VehicleClasses, and the
            // converter turns it into the icon's image source.
            iconDataTemplate.SetBinding(IconCell.IconColorableImageSourceProperty, new Binding(".", converter: new TrailSystemTypeConverter()));
            // calculate total width based on icons perfectly filling each line, allowing the last icon to be cut off at screen edge
            double requestWidth = (newHeight + spacing) * maxIconsPerRow;

            var trailSystemVehicleTypeIcons = new WrapPanel
            {
                Padding = 0,
                Spacing = spacing,
                WidthRequest = requestWidth,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Alignment = WrapPanelAlignment.RightMultiRow,
                BindingContext = viewModel,
                ItemTemplate = iconDataTemplate
            };
            trailSystemVehicleTypeIcons.SetBinding(WrapPanel.ItemsSourceProperty, $"{nameof(viewModel.TrailSystem)}.{nameof(viewModel.TrailSystem.VehicleClasses)}");

            return trailSystemVehicleTypeIcons;
        }
    }
}
