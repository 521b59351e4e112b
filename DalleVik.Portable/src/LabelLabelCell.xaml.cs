/*
 * Builds a list cell that shows a title label and a description label, either stacked or side by
 * side. The constructor creates both labels once, and then UpdateLayout wraps them in a new grid
 * that becomes the cell's View. Changing CellOrientation to a different value rebuilds that grid
 * in the other arrangement. The change callbacks of Title, Description and CellStyleId write
 * straight into the labels. The grid's background is bound two-way to the cell's own
 * BackgroundColor property.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class LabelLabelCell : ViewCell
    {
        /// <summary>
        /// This is the left and right margin of both labels. It is passed as the horizontal part of
        /// Thickness(15, 0), so the top and bottom margins stay 0.
        /// </summary>
        public const int CellPadding = 15;

        /// <summary>
        /// Unlike the other string properties, this one sets the title label's StyleId, not its
        /// text.
        /// </summary>
        public static readonly BindableProperty CellStyleIdProperty = BindableProperty.Create(
            "CellStyleId",
            typeof(string),
            typeof(LabelLabelCell),
            string.Empty,
            propertyChanged: (bindable, oldValue, newValue)
                => ((LabelLabelCell)bindable).titleLabel.StyleId = (string)newValue
        );

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            "Description",
            typeof(string),
            typeof(LabelLabelCell),
            string.Empty,
            propertyChanged: (bindable, oldValue, newValue)
                => ((LabelLabelCell)bindable).descriptionLabel.Text = (string)newValue
        );

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            "Title",
            typeof(string),
            typeof(LabelLabelCell),
            string.Empty,
            propertyChanged: (bindable, oldValue, newValue)
                => ((LabelLabelCell)bindable).titleLabel.Text = (string)newValue
        );

        /// <summary>
        /// This property has no change callback. The grid follows it through the two-way binding
        /// made in UpdateLayout.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(
                "BackgroundColor",
                typeof(Color),
                typeof(LabelLabelCell),
                Color.Default);

        /// <summary>
        /// This is a plain field, not a bindable property. It starts at the enum default,
        /// StackOrientation.Vertical, so a new cell shows the title above the description.
        /// </summary>
        StackOrientation cellOrientation;
        Label descriptionLabel;
        Label titleLabel;

        /// <summary>
        /// SetLabels must run first, because UpdateLayout reads both label fields.
        /// </summary>
        public LabelLabelCell()
        {
            SetLabels();
            UpdateLayout();
        }

        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            set
            {
                // The ordinal check returns early when nothing changed, including when both values
                // are null. Otherwise SetValue fires the callback that copies the text into
                // descriptionLabel, and OnPropertyChanged raises PropertyChanged under this
                // property's name through its caller-name parameter.
                if (string.Equals(Description, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(DescriptionProperty, value);
                OnPropertyChanged();
            }
        }

        public StackOrientation CellOrientation
        {
            get
            {
                return cellOrientation;
            }

            set
            {
                // This setter is the only route to a new layout: each real change throws away the
                // current grid and builds another one.
                if (cellOrientation == value)
                {
                    return;
                }
                cellOrientation = value;
                OnPropertyChanged();
                UpdateLayout();
            }
        }

        public string CellStyleId
        {
            get
            {
                return (string)GetValue(CellStyleIdProperty);
            }
            set
            {
                if (string.Equals(CellStyleId, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(CellStyleIdProperty, value);
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                if (string.Equals(Title, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }

        public Label TitleLabel
        {
            get
            {
                return titleLabel;
            }
            set
            {
                // The setter only swaps the field. The new label reaches the screen the next time
                // UpdateLayout builds a grid, and the Title and CellStyleId callbacks write to
                // whichever label the field holds at that moment.
                if (Equals(titleLabel, value))
                {
                    return;
                }

                titleLabel = value;
                OnPropertyChanged();
            }
        }

        public Label DescriptionLabel
        {
            get
            {
                return descriptionLabel;
            }
            set
            {
                if (Equals(descriptionLabel, value))
                {
                    return;
                }
                descriptionLabel = value;
                OnPropertyChanged();
            }
        }

        public Color BackgroundColor
        {
            get
            { return (Color)GetValue(BackgroundColorProperty); }
            set
            {
                if (BackgroundColor == value)
                {
                    return;
                }
                SetValue(BackgroundColorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// In vertical mode the Star rows split the leftover height equally, which centres the two
        /// Auto rows. For example, a 60-unit cell with two 20-unit labels leaves 10 units above and
        /// 10 below. In horizontal mode the Star column takes the free width, and the Auto column
        /// fits the description at the right.
        /// </summary>
        Grid CreateGrid(bool isVertical)
        {
            Grid grid = new Grid
            {
                Margin = 0,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            if (isVertical)
            {
                grid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}
                };
            }
            else
            {
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1,GridUnitType.Auto)}
                };
            }
            return grid;
        }

        void SetLabels()
        {
            var vertical = CellOrientation == StackOrientation.Vertical;

            // Both labels truncate at the tail, so long text stays on one line.
            titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = vertical ? LayoutOptions.End : LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = FontHelper.BodyText,
                Margin = new Thickness(CellPadding, 0)
            };

            descriptionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = vertical ? LayoutOptions.Start : LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = FontHelper.BodyText,
                Margin = new Thickness(CellPadding, 0),
                TextColor = ColorPalette.TextGray
            };
        }

        void UpdateLayout()
        {
            var vertical = CellOrientation == StackOrientation.Vertical;

            // These options are set again on every rebuild. In vertical mode the title hugs the
            // bottom of its row and the description hugs the top of its row, so the two meet in
            // the middle. In horizontal mode both labels are centred in the single row.
            titleLabel.VerticalOptions = vertical ? LayoutOptions.End : LayoutOptions.Center;
            descriptionLabel.VerticalOptions = vertical ? LayoutOptions.Start : LayoutOptions.Center;

            var grid = CreateGrid(vertical);

            // Children.Add takes the column, then the row. In vertical mode the labels go to
            // column 0, rows 1 and 2. In horizontal mode they share row 0, in columns 0 and 1.
            if (vertical)
            {
                grid.Children.Add(titleLabel, 0, 1);
                grid.Children.Add(descriptionLabel, 0, 2);
            }
            else
            {
                grid.Children.Add(titleLabel, 0, 0);
                grid.Children.Add(descriptionLabel, 1, 0);
            } 

            // Each new grid gets its own binding, so a rebuilt layout keeps following the cell's
            // BackgroundColor.
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", BindingMode.TwoWay, source: this));
            View = grid;
        }
    }
}
