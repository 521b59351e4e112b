/*
 * Builds a one-row list cell with a fixed label at the left, a truncating label in the middle, and
 * an indicator at the right edge. The constructor creates all four views and places them in a
 * three-column grid, which becomes the cell's View. The two indicator views, a chevron image and a
 * "+" label, share the last column. Static bindable properties, exposed through read-only
 * accessors, set the two label texts and switch each indicator on or off. Their callbacks write
 * into the views that the constructor built.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class LabelLabelDislosureIndicatorCell : ViewCell
    {
        /// <summary>
        /// The callback casts the bindable straight to this cell type and writes into whatever
        /// label LeftLabel holds at that time.
        /// </summary>
        private static BindableProperty leftLabelTextProperty = BindableProperty.Create(
               "Text",
               typeof(string),
               typeof(LabelLabelDislosureIndicatorCell),
               string.Empty,
               propertyChanged: (bindable, oldValue, newValue)
                   => ((LabelLabelDislosureIndicatorCell)bindable).LeftLabel.Text = (string)newValue
           );

        private static BindableProperty rightLabelTextProperty = BindableProperty.Create(
            "Text",
            typeof(string),
            typeof(LabelLabelDislosureIndicatorCell),
            string.Empty,
            propertyChanged: (bindable, oldValue, newValue)
                => ((LabelLabelDislosureIndicatorCell)bindable).RightLabel.Text = (string)newValue
        );

        /// <summary>
        /// The default is true, which matches a view's own IsVisible, so both indicators show until
        /// a binding sets false. The callback uses an as-cast and returns without effect when the
        /// bindable is not this cell type.
        /// </summary>
        private static BindableProperty disclosureImageVisibleProperty = BindableProperty.Create(
            "IsVisible",
            typeof(bool),
            typeof(LabelLabelDislosureIndicatorCell),
            true,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var cell = bindable as LabelLabelDislosureIndicatorCell;
                if (cell == null)
                {
                    return;
                }

                cell.DisclosureImage.IsVisible = (bool)newValue;
            }
        );

        /// <summary>
        /// This follows the same pattern as the image flag, but it applies to the "+" label.
        /// </summary>
        private static BindableProperty disclosureTextVisibleProperty = BindableProperty.Create(
            "IsVisible",
            typeof(bool),
            typeof(LabelLabelDislosureIndicatorCell),
            true,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var cell = bindable as LabelLabelDislosureIndicatorCell;
                if (cell == null)
                {
                    return;
                }

                cell.DisclosureText.IsVisible = (bool)newValue;
            }
        );

        private Label leftLabel;
        private Label rightLabel;
        private Image disclosureImage;
        private Label disclosureText;
        private Grid cellGrid;

        public LabelLabelDislosureIndicatorCell()
        {
            // NoWrap, inside an Auto column, gives the left label the full width of its text.
            LeftLabel = new Label
            {
                FontSize = FontHelper.Small,
                FontFamily = CustomFontFamily.DefaultLabel,
                Padding = new Thickness(5, 0, 5, 0),
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // This label sits in the Star column and is pushed to that column's right end, so it
            // is the view that shrinks and truncates at the tail. For example, a 300-unit cell
            // minus 20 units of grid padding leaves 280. With a 100-unit left label and a 20-unit
            // indicator, this label gets 160.
            RightLabel = new Label
            {
                FontSize = FontHelper.Small,
                FontFamily = CustomFontFamily.DefaultLabel,
                Padding = new Thickness(0, 0, 5, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // A gray "+" whose font size is 10 more than FontHelper.Large, with 8 units of padding
            // on the right.
            DisclosureText = new Label
            {
                Text = "+",
                TextColor = Color.Gray,
                FontSize = FontHelper.Large + 10,
                FontFamily = CustomFontFamily.Thin,
                Padding = new Thickness(0, 0, 8, 0),
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            DisclosureImage = new ChevronImage(LayoutOptions.End);

            // Thickness(10, 10) gives 10 units of padding on every side, and the single Star row
            // fills the height of the cell.
            CellGrid = new Grid()
            {
                Padding = new Thickness(10, 10),
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    },
                ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition {Width = GridLength.Auto},
                        new ColumnDefinition {Width = GridLength.Star},
                        new ColumnDefinition {Width = GridLength.Auto}
                    }
            };

            CellGrid.Children.Add(LeftLabel, 0, 0);
            CellGrid.Children.Add(RightLabel, 1, 0);
            // The image and the "+" label occupy the same cell, column 2 and row 0, so they
            // overlap. Which one can be seen depends on the two visibility properties.
            CellGrid.Children.Add(DisclosureImage, 2, 0);
            CellGrid.Children.Add(DisclosureText, 2, 0);
            CellGrid.BackgroundColor = Color.White;

            View = CellGrid;
        }

        public Label LeftLabel
        {
            get { return leftLabel; }
            set
            {
                // Replacing the label after construction only swaps this reference. The grid still
                // holds the earlier label, while the text callback writes to the new one.
                if (Equals(leftLabel, value))
                {
                    return;
                }

                leftLabel = value;
                OnPropertyChanged();
            }
        }

        public Label RightLabel
        {
            get { return rightLabel; }
            set
            {
                if (Equals(rightLabel, value))
                {
                    return;
                }
                rightLabel = value;
                OnPropertyChanged();
            }
        }

        public Image DisclosureImage
        {
            get { return disclosureImage; }
            set
            {
                if (Equals(disclosureImage, value))
                {
                    return;
                }
                disclosureImage = value;
                OnPropertyChanged();
            }
        }

        public Label DisclosureText
        {
            get { return disclosureText; }
            set
            {
                if (Equals(disclosureText, value))
                {
                    return;
                }
                disclosureText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// These accessors expose the private static fields, for example for SetBinding calls.
        /// </summary>
        public static BindableProperty LeftLabelTextProperty
        {
            get { return leftLabelTextProperty; }
        }

        public static BindableProperty RightLabelTextProperty
        {
            get { return rightLabelTextProperty; }
        }

        public static BindableProperty DisclosureImageIsVisibleProperty
        {
            get { return disclosureImageVisibleProperty; }
        }

        public static BindableProperty DisclosureTextIsVisibleProperty
        {
            get { return disclosureTextVisibleProperty; }
        }

        /// <summary>
        /// This property is protected, so derived cells can reach the grid. Assigning it only
        /// stores the reference and does not change View.
        /// </summary>
        protected Grid CellGrid
        {
            get { return cellGrid; }
            set
            {
                if (Equals(cellGrid, value))
                {
                    return;
                }
                cellGrid = value;
                OnPropertyChanged();
            }
        }
    }
}
