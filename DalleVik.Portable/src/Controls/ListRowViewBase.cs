/*
 * Builds a fixed-height list row as an AbsoluteLayout that stacks three full-size layers in add
 * order: a content grid holding a horizontal title stack (icon, label, coloured dot), an optional
 * bottom divider, and a transparent button on top that forwards taps to the row's Command. The
 * four bindable properties react through propertyChanged callbacks in the static constructor that
 * reach into those child views, so LayoutView must have created them first; every constructor
 * calls it directly or through chaining. Derived rows add their own view to the grid's second
 * column through SetContent and can restyle through the virtual LayoutView and SetIsEnabled.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Rectangle = Xamarin.Forms.Rectangle;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// The row is both a layout and a property-change source; plain CLR properties raise
    /// PropertyChanged through OnPropertyChanged so that bindings whose BindingContext is this row
    /// see them.
    /// </summary>
    public class ListRowViewBase : AbsoluteLayout, INotifyPropertyChanged
    {
        /// <summary>
        /// Only the icon height is fixed at 23; AspectFit lets the width follow the image's
        /// proportions.
        /// </summary>
        private const int IconSize = 23;

        static ListRowViewBase()
        {
            // Each bindable property is created once per type here, and its callback casts the
            // bindable back to the row to update the matching child view.
            commandProperty = BindableProperty.Create(nameof(Command),
                typeof(CommandEx),
                typeof(ListRowViewBase),
                null,
                BindingMode.OneWay,
                null,
                (bindable,
                 oldValue,
                 newValue) =>
                {
                    var row = (ListRowViewBase)bindable;
                    // The tap layer is visible only while a command is set; with Command null the
                    // row shows no button and taps on it are not handled.
                    row.button.IsVisible = newValue != null;
                });

            isEnabledProperty = BindableProperty.Create(nameof(IsEnabled),
                typeof(bool),
                typeof(ListRowViewBase),
                true,
                BindingMode.OneWay,
                null,
                (bindable,
                 oldValue,
                 newValue) =>
                {
                    var row = (ListRowViewBase)bindable;
                    // Reapplies the enabled look through the virtual hook, so a derived row's
                    // override also runs on this change.
                    row.SetIsEnabled((bool)newValue);
                });

            isLastRowProperty = BindableProperty.Create(nameof(IsLastRow),
                typeof(bool),
                typeof(ListRowViewBase),
                false,
                BindingMode.OneWay,
                null,
                (bindable,
                 oldValue,
                 newValue) =>
                {
                    var row = (ListRowViewBase)bindable;
                    // A last row gets a full-width divider and any other row gets a 15 left inset.
                    // This replaces the 25 inset set by shouldIndentDivider: through the setter,
                    // assigning false on a new row returns early and keeps 25, while setting true
                    // and then false leaves 15.
                    row.Divider.Margin = new Thickness((bool)newValue ? 0 : 15, 0, 0, 0);
                });

            titleColorIndicatorProperty = BindableProperty.Create(nameof(TitleColorIndicator),
                typeof(Color),
                typeof(ListRowViewBase),
                Color.Transparent,
                BindingMode.OneWay,
                null,
                (bindable,
                 oldValue,
                 newValue) =>
                {
                    var row = (ListRowViewBase)bindable;
                    // Wraps the colour in a new SolidColorBrush because the ellipse's Fill is a
                    // Brush; the default is Transparent.
                    row.TitleIndicator.Fill = new SolidColorBrush((Color)newValue);
                });
        }

        #region Bindable Properties

        /// <summary>
        /// The command property.
        /// </summary>
        private static readonly BindableProperty commandProperty;

        /// <summary>
        /// Gets the command property.
        /// </summary>
        /// <value>The command property.</value>
        public static BindableProperty CommandProperty
        {
            get { return commandProperty; }
        }

        /// <summary>
        /// The is enabled property.
        /// </summary>
        private static readonly BindableProperty isEnabledProperty;

        /// <summary>
        /// Gets the is enabled property.
        /// </summary>
        /// <value>The is enabled property.</value>
        public static BindableProperty IsEnabledProperty
        {
            get { return isEnabledProperty; }
        }

        /// <summary>
        /// The is last row property.
        /// </summary>
        private static readonly BindableProperty isLastRowProperty;

        /// <summary>
        /// Gets the is last row property.
        /// </summary>
        /// <value>The is last row property.</value>
        public static BindableProperty IsLastRowProperty
        {
            get { return isLastRowProperty; }
        }

        private static readonly BindableProperty titleColorIndicatorProperty;

        public static BindableProperty TitleColorIndicatorProperty
        {
            get { return titleColorIndicatorProperty; }
        }

        #endregion

        /// <summary>
        /// The full-row tap layer; it is created in LayoutView and used by the Command and
        /// IsEnabled callbacks.
        /// </summary>
        private Button button;

        /// <summary>
        /// The content grid.
        /// </summary>
        private Grid contentGrid;

        /// <summary>
        /// The is grouped.
        /// </summary>
        private bool isGrouped;

        /// <summary>
        /// The show divider.
        /// </summary>
        private bool showDivider = true;

        /// <summary>
        /// The should indent divider.
        /// </summary>
        private bool shouldIndentDivider;

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public CommandEx Command
        {
            get
            {
                return (CommandEx)GetValue(CommandProperty);
            }

            set
            {
                // The early return on an equal value also skips the extra OnPropertyChanged call.
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The cell image path.
        /// </summary>
        private string cellImagePath;

        /// <summary>
        /// Gets or sets the cell image path.
        /// </summary>
        /// <value>The cell image path.</value>
        public string CellImagePath
        {
            get { return cellImagePath; }

            set
            {
                // Ordinal comparison means only an exact text change raises PropertyChanged, which
                // is what refreshes the TitleImage binding.
                if (string.Equals(cellImagePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                cellImagePath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:DalleVik.Portable.Controls.ListRowViewBase"/> is
        /// enabled.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get
            {
                return (bool)GetValue(IsEnabledProperty);
            }

            set
            {
                if (IsEnabled == value)
                {
                    return;
                }

                SetValue(IsEnabledProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:DalleVik.Portable.Controls.ListRowViewBase"/> is
        /// last row.
        /// </summary>
        /// <value><c>true</c> if is last row; otherwise, <c>false</c>.</value>
        public bool IsLastRow
        {
            get
            {
                return (bool)GetValue(IsLastRowProperty);
            }

            set
            {
                if (IsLastRow == value)
                {
                    return;
                }

                SetValue(IsLastRowProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the color of the title indicator.
        /// </summary>
        /// <value>The title indicator color.</value>
        public Color TitleColorIndicator
        {
            get
            {
                return (Color)GetValue(TitleColorIndicatorProperty);
            }

            set
            {
                if (TitleColorIndicator == value)
                {
                    return;
                }

                SetValue(TitleColorIndicatorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The title stack.
        /// </summary>
        private StackLayout titleStack;

        /// <summary>
        /// Gets or sets the title stack.
        /// </summary>
        /// <value>The title stack.</value>
        public StackLayout TitleStack
        {
            get
            {
                return titleStack;
            }

            set
            {
                if (Equals(titleStack, value))
                {
                    return;
                }

                titleStack = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The title label.
        /// </summary>
        private Label titleLabel;

        /// <summary>
        /// Gets the title label.
        /// </summary>
        /// <value>The title label.</value>
        public Label TitleLabel
        {
            get
            {
                return titleLabel;
            }

            private set
            {
                if (Equals(titleLabel, value))
                {
                    return;
                }

                titleLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The title image.
        /// </summary>
        private Image titleImage;

        /// <summary>
        /// Gets the title image.
        /// </summary>
        /// <value>The title image.</value>
        public Image TitleImage
        {
            get
            {
                return titleImage;
            }

            private set
            {
                if (Equals(titleImage, value))
                {
                    return;
                }

                titleImage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The divider.
        /// </summary>
        private BoxView divider;

        /// <summary>
        /// Gets the divider.
        /// </summary>
        /// <value>The divider.</value>
        public BoxView Divider
        {
            get
            {
                return divider;
            }

            set
            {
                if (Equals(divider, value))
                {
                    return;
                }

                divider = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The title indicator.
        /// </summary>
        private Ellipse titleIndicator;

        /// <summary>
        /// Gets the title indicator.
        /// </summary>
        /// <value>The title indicator.</value>
        public Ellipse TitleIndicator
        {
            get
            {
                return titleIndicator;
            }

            set
            {
                if (Equals(titleIndicator, value))
                {
                    return;
                }

                titleIndicator = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Chains to the title constructor, so the label text starts as null.
        /// </summary>
        public ListRowViewBase() : this(null)
        {

        }

        /// <summary>
        /// Because of the chaining, LayoutView has already run while showDivider still held its
        /// initializer value true, so the divider always exists here and is only hidden afterwards.
        /// </summary>
        public ListRowViewBase(string title, bool showDivider) : this(title)
        {
            this.showDivider = showDivider;

            // Divider is built whenever showDivider was true during LayoutView, so in this path
            // the check always finds it.
            if (Divider != null)
            {
                Divider.IsVisible = showDivider;
            }
        }

        public ListRowViewBase(string title)
        {
            LayoutView();
            TitleLabel.Text = title;
        }

        /// <summary>
        /// Both fields are assigned before LayoutView because LayoutView reads them to choose the
        /// title margin and divider indent.
        /// </summary>
        public ListRowViewBase(
            string title,
            bool isGrouped,
            bool shouldIndentDivider)
        {
            this.isGrouped = isGrouped;
            this.shouldIndentDivider = shouldIndentDivider;

            // LayoutView is virtual and called from the constructor, so an override runs before
            // any derived constructor body has set that class's own fields.
            LayoutView();
            TitleLabel.Text = title;
        }

        /// <summary>
        /// Layouts the view.
        /// </summary>
        protected virtual void LayoutView()
        {
            // A height request of 44 fixes the row height; the content grid is centred vertically
            // within it.
            BackgroundColor = ColorPalette.White;
            HeightRequest = 44;

            // Column 0 is Auto and sized to the title stack, and column 1 is Star and takes the
            // remaining width for whatever SetContent adds.
            contentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 5,
                Padding = 0,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = GridLength.Star,
                    },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = GridLength.Auto,
                    },

                    new ColumnDefinition
                    {
                        Width = GridLength.Star,
                    },
                },
            };

            // Title text inset: padding of 10 plus a grouped margin of 10 starts the stack 20 from
            // the left edge, while an ungrouped row starts it at 10.
            Thickness titleStackMargin = new Thickness(0);
            if (isGrouped)
            {
                titleStackMargin = new Thickness(10, 0, 0, 0);
            }

            TitleStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = titleStackMargin,
            };

            TitleImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = IconSize,
            };
            // The image binds to this row's CellImagePath, converted from string to an image
            // source, so setting CellImagePath later updates the icon.
            TitleImage.BindingContext = this;
            TitleImage.SetBinding(Image.SourceProperty, "CellImagePath",
                converter: new StringToImageSourceConverter(false));

            // NoWrap keeps a long title on a single line so the row keeps its fixed height.
            TitleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = FontHelper.Small,
            };

            TitleIndicator = new Ellipse
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 10,
                WidthRequest = 10,
            };
            // The dot's Fill is also bound to TitleColorIndicator on this row, besides the
            // property's change callback.
            TitleIndicator.BindingContext = this;
            TitleIndicator.SetBinding(Shape.FillProperty, "TitleColorIndicator");

            // Children are added in this order so the icon sits left of the label and the dot
            // comes right after the text.
            TitleStack.Children.Add(TitleImage);
            TitleStack.Children.Add(TitleLabel);
            TitleStack.Children.Add(TitleIndicator);

            contentGrid.Children.Add(TitleStack);
            // SizeProportional with a rectangle of (0, 0, 1, 1) places the grid at the origin and
            // sizes it to the full width and height of the row; the divider and button below use
            // the same bounds.
            Children.Add(contentGrid, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);

            // The divider is created only when showDivider is true at this point; otherwise
            // Divider stays null.
            if (showDivider)
            {
                Thickness dividerMargin = new Thickness(0);

                // An indented divider starts 25 from the left, roughly under the title text,
                // instead of running edge to edge.
                if (shouldIndentDivider)
                {
                    dividerMargin = new Thickness(25, 0, 0, 0);
                }

                Divider = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 1,
                    Color = ColorPalette.GrayDividerLine,
                    Margin = dividerMargin,
                };

                Children.Add(Divider, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);
            }

            // Added last so it is drawn above the grid and divider and receives taps across the
            // whole row once visible.
            button = new Button
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Margin = 0,
                BorderWidth = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
            };
            // Command is read when the tap happens, so a later reassignment takes effect without
            // rebuilding the button; the button's own argument is ignored and null is always
            // passed on.
            button.Command = new CommandEx(arg =>
             {
                 if (Command != null)
                 {
                     Command.Execute(null);
                 }
             });

            Children.Add(button, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);
        }

        /// <summary>
        /// Sets the is enabled.
        /// </summary>
        /// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
        protected virtual void SetIsEnabled(bool isEnabled)
        {
            // Only the label is dimmed; the icon, dot and added content keep full opacity.
            if (isEnabled)
            {
                TitleLabel.Opacity = 1;
                button.IsEnabled = true;
            }
            else
            {
                // Disabling the button stops taps from reaching Command while the row stays
                // visible at 40 percent label opacity.
                TitleLabel.Opacity = 0.4;
                button.IsEnabled = false;
            }
        }

        /// <summary>
        /// Sets the content.
        /// </summary>
        /// <param name="view">View.</param>
        protected void SetContent(View view)
        {
            // Places the view in column 1, row 0, beside the title stack; several calls put views
            // in the same cell, on top of each other. contentGrid is created by LayoutView, so an
            // override must call the base LayoutView before calling this.
            contentGrid.Children.Add(view, 1, 0);
        }
    }
}
