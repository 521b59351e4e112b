/*
 * Builds, entirely in code, a list row with a tinted icon on the left, a title, description and
 * date stacked in the middle, a chevron on the right, and a full-width border line. The
 * constructor builds the view once. All row content comes from bindings resolved by name against
 * the cell's BindingContext, so each item must expose Title, Description, PostedDateAbbreviated,
 * InformationIconColorableImage and Color. The grid has three columns (35, star, 35) and two
 * auto-height rows.
 */
using DalleVik.Portable.Extensions;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class ServiceBulletinCell : ViewCell
    {
        public ServiceBulletinCell()
        {
            View = CreateView();
        }

        /// <summary>
        /// Row 0 holds the content and row 1 holds the border line; because both rows are Auto, the
        /// row heights follow the text stack and the line's own height.
        /// </summary>
        private Grid CreateView()
        {
            var grid = new Grid
            {
                BackgroundColor = ColorPalette.White,

                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto }
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 35 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 35 }
                },

                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var titleLabel = new Label
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,

                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");

            // Word wrapping lets a long description span several lines, and the Auto row grows to
            // fit it.
            var descriptionLabel = new Label
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,

                FontSize = 16,
                TextColor = ColorPalette.TextGray,
                LineBreakMode = LineBreakMode.WordWrap,
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");

            // Tail truncation cuts a long date at its end instead of wrapping it.
            var dateLabel = new Label
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,

                FontSize = 16,
                TextColor = ColorPalette.TextGray,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            dateLabel.SetBinding(Label.TextProperty, "PostedDateAbbreviated");

            var chevronImage = new Image
            {
                Margin = new Thickness(5),
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.Chevron.png"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 16,
                WidthRequest = 10
            };

            var informationImage = new ColorableImage
            {
                Margin = new Thickness(0, 10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 20,
                HeightRequest = 20
            };
            // The bound value is a string that the converter turns into the image source; the tint
            // comes from a separate binding, so icon and color can change independently.
            informationImage.SetBinding(ColorableImage.ColorableImageSourceProperty, "InformationIconColorableImage", converter: new StringToColorableImageSourceConverter());
            informationImage.SetBinding(ColorableImage.TintColorProperty, "Color");

            var borderLine = new BorderLine
            {
                VerticalOptions = LayoutOptions.End,
            };

            // The 12-unit vertical margin keeps the text off the row edges, and the 5-unit spacing
            // separates the three labels.
            var textStack = new StackLayout
            {
                Margin = new Thickness(0, 12),
                Spacing = 5,

                Children =
                {
                    titleLabel,
                    descriptionLabel,
                    dateLabel
                }
            };

            // The icon and chevron span both rows, so they stay vertically placed across the full
            // cell height, including the row that holds the line.
            grid.Children.Add(informationImage, 0, 0);
            Grid.SetRowSpan(informationImage, 2);
            grid.Children.Add(textStack, 1, 0);
            grid.Children.Add(chevronImage, 2, 0);
            Grid.SetRowSpan(chevronImage, 2);
            // The border spans all three columns, so it runs under the icon and chevron as well as
            // the text.
            grid.Children.Add(borderLine, 0, 1);
            Grid.SetColumnSpan(borderLine, 3);

            return grid;
        }
    }
}
