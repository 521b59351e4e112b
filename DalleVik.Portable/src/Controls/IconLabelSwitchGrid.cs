/*
 * IconLabelSwitchGrid lays out one settings row: an icon, a single-line title and a switch, with
 * an optional one-unit divider underneath. CellImagePath, CellTitle and IsToggled are bindable
 * from outside, and each has a changed-callback that copies the new value into the matching CLR
 * property. The inner image, label and switch bind back to those CLR properties with the grid
 * itself as their source, so an outside value reaches the child views through the grid. Each flip
 * of the switch is sent to the usage logger together with the row's title.
 */
using System;
using Xamarin.Forms;

using DalleVik.Portable.Converters;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Controls
{
    public class IconLabelSwitchGrid : Grid
    {
        const int IconSize = 23;

        /// <summary>
        /// The callback writes through the CellImagePath setter, which keeps the value in a plain
        /// field and raises PropertyChanged so the inner image binding refreshes.
        /// </summary>
        private static BindableProperty cellImagePathProperty = BindableProperty.Create(
            propertyName: "CellImagePath",
            returnType: typeof(string),
            declaringType: typeof(IconLabelSwitchGrid),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((IconLabelSwitchGrid)bindable).CellImagePath = (string)newValue
        );

        private static BindableProperty cellTitleProperty = BindableProperty.Create(
            propertyName: "CellTitle",
            returnType: typeof(string),
            declaringType: typeof(IconLabelSwitchGrid),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((IconLabelSwitchGrid)bindable).CellTitle = (string)newValue
        );

        private static BindableProperty isToggledProperty = BindableProperty.Create(
            propertyName: "IsToggled",
            returnType: typeof(bool),
            declaringType: typeof(IconLabelSwitchGrid),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((IconLabelSwitchGrid)bindable).IsToggled = (bool)newValue
        );


        private Xamarin.Forms.Image cellImage;
        private Switch cellSwitch;
        private Label lblCellTitle;

        public static BindableProperty CellImagePathProperty => cellImagePathProperty;

        public static BindableProperty CellTitleProperty => cellTitleProperty;

        public static BindableProperty IsToggledProperty => isToggledProperty;

        /// <summary>
        /// CellTitle and CellImagePath store their values in fields, not through SetValue, so
        /// reading the bindable property returns its own stored value, which can differ from these
        /// fields.
        /// </summary>
        private string cellTitle;
        public string CellTitle
        {
            get => cellTitle;
            set
            {
                // Ordinal comparison ends the call early on an unchanged title, so the binding
                // gets no redundant change notification.
                if (String.Equals(cellTitle, value, StringComparison.Ordinal))
                    return;

                cellTitle = value;
                OnPropertyChanged();

                // The switch gets a space-free automation id built from the title, for example
                // "Dark Mode" gives "swtDarkMode"; a null title leaves the previous id in place.
                if (cellTitle != null)
                    cellSwitch.AutomationId = "swt" + cellTitle.Replace(" ", string.Empty);
            }
        }

        private string cellImagePath;
        public string CellImagePath
        {
            get => cellImagePath;
            set
            {
                if (String.Equals(cellImagePath, value, StringComparison.Ordinal))
                    return;

                cellImagePath = value;
                OnPropertyChanged();
            }
        }

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            // SetValue runs isToggledProperty's changed-callback, which calls this setter again;
            // the equality check above ends that second pass.
            set
            {
                if (IsToggled == value)
                    return;

                SetValue(IsToggledProperty, value);
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// showDivider adds a second grid row holding a horizontal border line across all seven
        /// columns.
        /// </summary>
        public IconLabelSwitchGrid(bool showDivider)
        {
            int columnPad = 10;

            cellImage = new Xamarin.Forms.Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = IconSize,
            };
            cellImage.BindingContext = this;
            // The converter turns the CellImagePath string into the image's ImageSource whenever
            // the grid raises a change for that property.
            cellImage.SetBinding(Xamarin.Forms.Image.SourceProperty, new Binding("CellImagePath", converter: new StringToImageSourceConverter(false)));
           
            lblCellTitle = new Label()
            {
                FontSize = FontHelper.DeviceWidthMedium,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            lblCellTitle.BindingContext = this;
            lblCellTitle.SetBinding(Label.TextProperty, "CellTitle");
         
            cellSwitch = new SkuSwitch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            cellSwitch.BindingContext = this;

            // The switch reads IsToggled from the grid.
            cellSwitch.SetBinding(Switch.IsToggledProperty, "IsToggled");

            // Only IsToggled changes are logged, with a line such as "  IconLabelSwitchGrid[Dark
            // Mode].on".
            cellSwitch.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Switch.IsToggled))
                {
                    var toggleState = cellSwitch.IsToggled ? "on" : "off";
                    UsageLoggerService.Log($"  IconLabelSwitchGrid[{CellTitle}].{toggleState}");
                }
            };

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            RowSpacing = 0;
            ColumnSpacing = 0;
            Padding = new Thickness(0d, 0d);

            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    // Row 0 takes all remaining height, and the optional divider row is a fixed 1
                    // unit.
                    Height = new GridLength(1, GridUnitType.Star)
                },
            };

            if(showDivider)
            {

                RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Absolute)
                });

                BorderLine displayDivider = new BorderLine(isHorizontal: true);
                Children.Add(displayDivider, 0, 1);
                // The span of 7 matches the seven column definitions set up below.
                Grid.SetColumnSpan(displayDivider, 7);
            }

            // The columns are 10 padding, 23 icon, 10 spacer, star text, 10 spacer, auto switch,
            // 10 padding, so 63 fixed units plus the switch width are reserved and the title gets
            // the rest.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                // left padding
                new ColumnDefinition
                {
                    Width = new GridLength(columnPad, GridUnitType.Absolute),
                },
              
                // image
                new ColumnDefinition
                {
                    Width = new GridLength(IconSize, GridUnitType.Absolute),
                },

                // spacer
                new ColumnDefinition
                {
                    Width = new GridLength(columnPad, GridUnitType.Absolute),
                },

                // text
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star),
                },

                // spacer
                 new ColumnDefinition
                {
                    Width = new GridLength(columnPad, GridUnitType.Absolute),
                },

                // switch
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Auto),
                },

                // right padding
                new ColumnDefinition
                {
                    Width = new GridLength(columnPad, GridUnitType.Absolute),
                },

            };

            // Children go in the odd columns 1, 3 and 5, which leaves the even columns as padding.
            Children.Add(cellImage, 1,0);
            Children.Add(lblCellTitle, 3, 0);
            Children.Add(cellSwitch, 5, 0);
        }

      
    }
}
