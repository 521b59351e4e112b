/*
 * ViewCell built in code: a four-column grid with an optional left image, a title-and-details
 * stack, a right-hand text and an optional tappable right image. Each bindable property pushes new
 * values straight into its label through a change callback, so updates need no rebuild. The image
 * paths and whether details are visible are fixed at construction.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>
    /// Row of an optional left image, a title with an optional details line, a right-hand value and an optional right image.
    /// </summary>
    public class IconLabelLabelIconCell : ViewCell
    {
        /// <summary>
        /// The callback casts the bindable to IconLabelLabelIconCell, so this property belongs only
        /// on instances of this class.
        /// </summary>
        public static readonly BindableProperty CellTitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(IconLabelLabelIconCell), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((IconLabelLabelIconCell)bindable).TitleLabel.Text = (string)newValue);

        public static readonly BindableProperty CellDetailsProperty = BindableProperty.Create(nameof(Details), typeof(string), typeof(IconLabelLabelIconCell), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((IconLabelLabelIconCell)bindable).DetailsLabel.Text = (string)newValue);

        /// <summary>
        /// Unlike title and details, this property has no CLR wrapper, so it is set with SetValue
        /// or a binding to "RightDetailsText".
        /// </summary>
        public static readonly BindableProperty CellRightDetailsProperty = BindableProperty.Create("RightDetailsText", typeof(string), typeof(IconLabelLabelIconCell), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((IconLabelLabelIconCell)bindable).RightDetails.Text = (string)newValue);

        public IconLabelLabelIconCell(string imageLeftPath, string imageRightPath, bool showDetails)
        {
            // When false, the details label stays in the stack but is not visible.
            DetailsLabel.IsVisible = showDetails;
            // The columns are 0 for the left image (auto), 1 for the title stack (the remaining
            // width), 2 for the right text (auto) and 3 for the right image (auto). An omitted
            // image leaves its auto column empty.
            CellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            CellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            CellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            CellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            if (!string.IsNullOrEmpty(imageLeftPath))
                CellGrid.Children.Add(new Image { Source = imageLeftPath, VerticalOptions = LayoutOptions.Center }, 0, 0);
            CellGrid.Children.Add(new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { TitleLabel, DetailsLabel } }, 1, 0);
            CellGrid.Children.Add(RightDetails, 2, 0);
            if (!string.IsNullOrEmpty(imageRightPath))
            {
                var rightImage = new Image { Source = imageRightPath, VerticalOptions = LayoutOptions.Center };
                // The tap raises OnRightImageTapped with this cell; with no subscriber nothing
                // happens.
                rightImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnRightImageTapped?.Invoke(this)) });
                CellGrid.Children.Add(rightImage, 3, 0);
            }
            View = CellGrid;
        }

        public event System.Action<Cell> OnRightImageTapped;

        public string Title
        {
            get => (string)GetValue(CellTitleProperty);
            set => SetValue(CellTitleProperty, value);
        }

        public string Details
        {
            get => (string)GetValue(CellDetailsProperty);
            set => SetValue(CellDetailsProperty, value);
        }

        /// <summary>
        /// Property initializers run before the constructor body, so these labels and the grid
        /// already exist when the constructor fills the layout.
        /// </summary>
        protected Label TitleLabel { get; } = new Label { FontSize = FontHelper.BodyText };

        protected Label DetailsLabel { get; } = new Label { FontSize = FontHelper.Small, TextColor = ColorPalette.TextGray };

        protected Label RightDetails { get; } = new Label { VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End };

        protected Grid CellGrid { get; } = new Grid { Padding = new Thickness(15, 10), ColumnSpacing = 10 };
    }
}
