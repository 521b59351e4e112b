/*
 * Builds a vehicle notification list cell in code: a top border, a content grid, a bottom border
 * and a light gray strip 15 units high, stacked vertically. The grid has five columns (15 padding,
 * 20 icon, 10 gap, star content, 15 padding) and three rows. Row 0 holds the bound icon beside the
 * title, posted date and description, row 1 a one-unit divider across every column, and row 2 a
 * calendar icon beside the coverage expiry text. All changing values come from bindings on the
 * cell's binding context.
 */
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Controls
{
    public class VehicleNotificationCell : ViewCell
    {
        // Public Constants

        public const int BorderHeight = 1;
        public const int BottomRowHeight = 52;
        public const int CellPadding = 15;

        public const int IconSize = 20;
        public const int IconPaddingRight = 10;

        // Constructors

        public VehicleNotificationCell()
        {
            this.View = CreateContentStack();
        }

        // Private Methods

        private Grid AddBackgroundGrayToGrid(Grid grid, int left, int top)
        {
            var backgroundGray = CreateGrayBackground();

            grid.Children.Add(backgroundGray, left, top);

            // The span is taken from the column count at the time of the call, so the columns must
            // already be defined; columns added later are not covered.
            Grid.SetColumnSpan(backgroundGray, grid.ColumnDefinitions.Count);

            return grid;
        }

        /// <summary>
        /// This places a new divider at (left, top) and stretches it across the columns, as above.
        /// Called with column 0, the span of 5 covers the full width. It returns the same grid it
        /// was given.
        /// </summary>
        private Grid AddBorderToGrid(Grid grid, int left, int top)
        {
            var border = CreateGrayBorder();

            grid.Children.Add(border, left, top);

            Grid.SetColumnSpan(border, grid.ColumnDefinitions.Count);

            return grid;
        }

        /// <summary>
        /// The image is fixed and tinted gray, unlike the row 0 icon, whose image and tint are
        /// bound. Its 15-unit top margin lines it up with the expiry label's margin.
        /// </summary>
        private ColorableImage CreateCalendarIcon()
        {
            var iconImageSource = "IconCalendar.png";

            var result = new ColorableImage
            {
                WidthRequest = IconSize,
                Aspect = Aspect.AspectFit,
                ColorableImageSource = new ColorableImageSource(iconImageSource),
                TintColor = ColorPalette.GrayVehicleNotificationIcon,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 15, 0, 0)
            };

            return result;
        }

        private Grid CreateContentGrid()
        {
            // Zero padding and spacing let the column widths alone set the layout, so content
            // starts 15 + 20 + 10 = 45 units from the left edge.
            var grid = new Grid()
            {
                Padding = 0,
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = ColorPalette.White,
                Margin = 0,
                RowDefinitions = {
                    // Row 0: The top bar for the cell
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },

                    // Row 1: The top bar for the bottom info most bar.
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },

                    // Row 2: The bottom info
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                },
                ColumnDefinitions = {
                    // Column 0: Left cell padding
                    new ColumnDefinition { Width = new GridLength(CellPadding, GridUnitType.Absolute) },

                    // Column 1: Icon
                    new ColumnDefinition { Width = new GridLength(IconSize, GridUnitType.Absolute) },

                    // Column 2: Icon padding right
                    new ColumnDefinition { Width = new GridLength(IconPaddingRight, GridUnitType.Absolute) },

                    // Column 3: Main cell content
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },

                    // Column 4: Right cell padding
                    new ColumnDefinition { Width = new GridLength(CellPadding, GridUnitType.Absolute) },
                },
            };

            // In row 0 the icon goes in column 1 and the text stack in the star column 3. Columns
            // 0, 2 and 4 stay empty as padding.
            grid.Children.Add(CreateIcon(), 1, 0);
            grid.Children.Add(CreateTitleDateDescriptionStack(), 3, 0);

            // Row 1 is an absolute 1-unit row, the same as BorderHeight, so the divider fills it
            // exactly.
            grid = AddBorderToGrid(grid, 0, 1);

            grid.Children.Add(CreateCalendarIcon(), 1, 2);
            grid.Children.Add(CreateCoverageExpiresLabel(), 3, 2);

            return grid;
        }

        private StackLayout CreateContentStack()
        {
            var grid = CreateContentGrid();

            // Zero spacing places the borders and the gray strip directly against the grid.
            var stack = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Children = {
                    CreateTopBorder(),
                    grid,
                    CreateGrayBorder(),
                    CreateGrayBackground()
                }
            };

            return stack;
        }

        private Label CreateCoverageExpiresLabel()
        {
            var label = CreateLabel(FontHelper.Small);
            label.Margin = new Thickness(0, 15);
            // The binding reads ExpirationDate from the binding context, and the converter turns
            // it into the displayed text.
            label.SetBinding(Label.TextProperty, "ExpirationDate", converter: new VehicleNotificationCoverageExpiresDateConverter());

            return label;
        }

        private BoxView CreateGrayBackground()
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = CellPadding,
                BackgroundColor = ColorPalette.LightGray,
            };
        }

        /// <summary>
        /// A new BoxView is built on every call, so each place that shows a divider gets its own
        /// view instance.
        /// </summary>
        private BoxView CreateGrayBorder()
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = BorderHeight,
                BackgroundColor = ColorPalette.GrayDividerLine
            };
        }

        private ColorableImage CreateIcon()
        {
            var result = new ColorableImage
            {
                WidthRequest = IconSize,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 15, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            // The image source is converted from the bound string. The tint binds to the same
            // Color path as the title text, so the icon and title share one colour.
            result.SetBinding(ColorableImage.ColorableImageSourceProperty, "IconColorableImage", BindingMode.Default, new StringToColorableImageSourceConverter());  
            result.SetBinding(ColorableImage.TintColorProperty, "Color");

            return result;
        }

        /// <summary>
        /// Every text label here starts gray and fills the width; callers change the weight or
        /// colour afterwards.
        /// </summary>
        private Label CreateLabel(double fontSize)
        {
            return new Label
            {
                TextColor = ColorPalette.Gray,
                FontSize = fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        private StackLayout CreateTitleDateDescriptionStack()
        {
            var titleLabel = CreateLabel(FontHelper.Medium);
            titleLabel.FontAttributes = FontAttributes.Bold;
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.SetBinding(Label.TextColorProperty, "Color");

            var dateLabel = CreateLabel(FontHelper.Small);
            dateLabel.Margin = new Thickness(0, 0, 0, 10);
            dateLabel.SetBinding(Label.TextProperty, "PostedDate", converter: new VehicleNotificationPostedDateConverter());

            var messageLabel = CreateLabel(FontHelper.Medium);
            messageLabel.TextColor = ColorPalette.Black;
            messageLabel.SetBinding(Label.TextProperty, "Description");
     
            // The 15-unit top and bottom margin matches the icon's 15-unit top margin, so the icon
            // lines up with the title.
            return new StackLayout()
            {
                Margin = new Thickness(0, 15),
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = {
                     titleLabel,
                     dateLabel,
                     messageLabel
                }
            };
        }

        private BoxView CreateTopBorder()
        {
            return this.CreateGrayBorder();
        }
    }
}
