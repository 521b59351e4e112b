/*
 * Builds a four-row stats panel: a large centred value with its units on top, then a left and a
 * right value on either side of a divider image, each with its units below. Every label starts
 * fully transparent, so nothing shows until AnimateLabels runs and fades the labels in from top to
 * bottom. Text reaches the labels through six bindable properties, whose change callbacks copy the
 * new string into the matching label. The constructor must run before any of those callbacks or
 * the animation, because both reach the labels through fields the constructor fills.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>
    /// Holds its labels and divider image as grid children and exposes them through public
    /// properties, so callers can style them or read them directly.
    /// </summary>
    public class FuriousStatsGrid : Grid
    {
        /// <summary>
        /// The value labels use the italic-bold custom font: the large size for the top value and
        /// the medium size for the side values.
        /// </summary>
        Label inputValueLabelLeft;
        Label inputValueLabelRight;
        Label inputValueLabelTop;
        /// <summary>
        /// The units labels use the small font from FontHelper and no custom family.
        /// </summary>
        Label inputUnitsLabelLeft;
        Label inputUnitsLabelRight;
        Label inputUnitsLabelTop;

        /// <summary>
        /// Final vertical offsets for the units labels after their entry slide, scaled from the
        /// divider height so the units sit nearer the values above them. For imageHeight 80, the
        /// top units end at -20 and the side units at -10.
        /// </summary>
        double unitsLabelTopTranslationY;
        double unitsLabelLeftRightTranslationY;

        /// <summary>
        /// Backing field for Image, which holds the divider placed in the centre column.
        /// </summary>
        Image gis;

        public FuriousStatsGrid(
            bool useStandardDividerImage,
            double fontSizeLarge,
            double fontSizeMedium,
            double imageHeight)
        {
            double largeFontSize = fontSizeLarge;
            double mediumFontSize = fontSizeMedium;
            double smallFontSize = FontHelper.Small;

            unitsLabelTopTranslationY = imageHeight * -0.25;
            unitsLabelLeftRightTranslationY = imageHeight * -0.125;

            string sourceProperty = "DalleVik.Portable.Resources.FuriousStandardDivider.png";
            // The standard divider is the default embedded resource; passing false selects the
            // mountain divider instead.
            if (!useStandardDividerImage)
            {
                sourceProperty = "DalleVik.Portable.Resources.FuriousMountainDivider.png";
            }

            // Assigned through the Image property, so its setter raises a change during
            // construction. The aspect-fit image is sized only by HeightRequest, and its resulting
            // width sets the Auto middle column.
            Image = new Image
            {
                Source = ImageSource.FromResource(sourceProperty),
                HeightRequest = imageHeight,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
            };

            // Opacity starts at 0 on every label so that the fade from 0 to 1 in AnimateLabel can
            // be seen. End alignment pushes the left value against the divider, and the right
            // value mirrors this with Start.
            inputValueLabelLeft = new Label
            {
                FontSize = mediumFontSize,
                FontFamily = CustomFontFamily.ItalicBold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Start,
                Opacity = 0,
            };

            inputValueLabelRight = new Label
            {
                FontSize = mediumFontSize,
                FontFamily = CustomFontFamily.ItalicBold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                Opacity = 0,
            };

            inputValueLabelTop = new Label
            {
                FontSize = largeFontSize,
                FontFamily = CustomFontFamily.ItalicBold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                Opacity = 0,
            };

            inputUnitsLabelLeft = new Label
            {
                FontSize = smallFontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Start,
                Opacity = 0,
            };

            // Only the right units label forbids wrapping, so its unit text stays on one line
            // within its column.
            inputUnitsLabelRight = new Label
            {
                FontSize = smallFontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                Opacity = 0,
            };

            inputUnitsLabelTop = new Label
            {
                FontSize = smallFontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                Opacity = 0,
            };

            HorizontalOptions = LayoutOptions.FillAndExpand;

            Padding = new Thickness(0, 0, 0, 0);
            RowSpacing = 0;
            // The 20-unit column gap keeps the side values clear of the divider. Rows have no
            // spacing, so each units label sits directly under its value.
            ColumnSpacing = 20;

            // All four rows are Auto, so each row is as tall as its tallest child. Row 3 holds
            // only the two side units labels.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                }
            };

            // The two Star columns split the leftover width equally, which keeps the Auto image
            // column centred whatever the label widths.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Auto)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                }
            };

            // Children.Add takes the column and then the row. The top value and top units span all
            // three columns, so their centred text is centred on the whole grid.
            Children.Add(inputValueLabelTop, 0, 0);
            SetColumnSpan(inputValueLabelTop, 3);

            Children.Add(inputUnitsLabelTop, 0, 1);
            SetColumnSpan(inputUnitsLabelTop, 3);

            // Row 2 places the side values on either side of the divider. Row 3 leaves the middle
            // cell under the image empty.
            Children.Add(inputValueLabelLeft, 0, 2);
            Children.Add(Image, 1, 2);
            Children.Add(inputValueLabelRight, 2, 2);

            Children.Add(inputUnitsLabelLeft, 0, 3);
            Children.Add(inputUnitsLabelRight, 2, 3);
        }

        public Image Image
        {
            get { return gis; }
            set
            {
                // Setting the same instance returns early, so no change notification fires.
                if (Equals(gis, value))
                {
                    return;
                }

                gis = value;
                // OnPropertyChanged with no argument takes the caller member name, so the
                // notification is named Image.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each label property follows the same pattern as Image: an equal value is ignored;
        /// otherwise the field is replaced and a notification carrying the property's own name is
        /// raised.
        /// </summary>
        public Label InputUnitsLabelLeft
        {
            get { return inputUnitsLabelLeft; }
            set
            {
                if (Equals(inputUnitsLabelLeft, value))
                {
                    return;
                }

                inputUnitsLabelLeft = value;
                OnPropertyChanged();
            }
        }

        public Label InputUnitsLabelRight
        {
            get { return inputUnitsLabelRight; }
            set
            {
                if (Equals(inputUnitsLabelRight, value))
                {
                    return;
                }

                inputUnitsLabelRight = value;
                OnPropertyChanged();
            }
        }

        public Label InputUnitsLabelTop
        {
            get { return inputUnitsLabelTop; }
            set
            {
                if (Equals(inputUnitsLabelTop, value))
                {
                    return;
                }

                inputUnitsLabelTop = value;
                OnPropertyChanged();
            }
        }

        public Label InputValueLabelLeft
        {
            get { return inputValueLabelLeft; }
            set
            {
                if (Equals(inputValueLabelLeft, value))
                {
                    return;
                }

                inputValueLabelLeft = value;
                OnPropertyChanged();
            }
        }

        public Label InputValueLabelRight
        {
            get { return inputValueLabelRight; }
            set
            {
                if (Equals(inputValueLabelRight, value))
                {
                    return;
                }

                inputValueLabelRight = value;
                OnPropertyChanged();
            }
        }

        public Label InputValueLabelTop
        {
            get { return inputValueLabelTop; }
            set
            {
                if (Equals(inputValueLabelTop, value))
                {
                    return;
                }

                inputValueLabelTop = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// After the caller's delay in milliseconds, starts one tier of labels every 125 ms: the
        /// top value, then the top units, then both side values together, then both side units
        /// together. With a delay of 500 the tiers start at 500, 625, 750 and 875 ms, and since
        /// each animation lasts 250 ms the last one settles near 1125 ms. Because the method is
        /// async void, callers cannot await it and it returns to them at its first await.
        /// </summary>
        public async void AnimateLabels(int delay)
        {
            await Task.Delay(delay);

            AnimateLabel(inputValueLabelTop, 0);
            await Task.Delay(125);
            AnimateLabel(inputUnitsLabelTop, unitsLabelTopTranslationY);
            await Task.Delay(125);
            AnimateLabel(inputValueLabelLeft, 0);
            AnimateLabel(inputValueLabelRight, 0);
            await Task.Delay(125);
            AnimateLabel(inputUnitsLabelLeft, unitsLabelLeftRightTranslationY);
            AnimateLabel(inputUnitsLabelRight, unitsLabelLeftRightTranslationY);
        }

        /// <summary>
        /// Snaps the label 30 units above its rest position, then runs the fade and the slide at
        /// the same time, since neither task is awaited. Both take 250 ms with SinOut easing, so
        /// the label drops into place while it appears. On a repeat call the opacity is already 1,
        /// so only the slide is seen again.
        /// </summary>
        private void AnimateLabel(Label label, double newYValue)
        {
            label.TranslationY = -30;
            label.FadeTo(1, 250, Easing.SinOut);
            // newYValue is where the slide stops: 0 for value labels and the negative offsets
            // computed in the constructor for units labels.
            label.TranslateTo(0, newYValue, 250, Easing.SinOut);
        }

        /// <summary>
        /// Each bindable property defaults to an empty string and flows one way. Its callback casts
        /// the owner back to this grid and writes the new string into one label. The callback runs
        /// only when the value changes, so setting an empty string before any other value leaves
        /// the label untouched.
        /// </summary>
        static BindableProperty inputUnitsLeftProperty = BindableProperty.Create(
            nameof(Label.Text),
            typeof(string),
            typeof(FuriousStatsGrid),
            string.Empty,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var prop = (FuriousStatsGrid)bindable;
                // A null value passes straight through the cast into the label's Text.
                prop.InputUnitsLabelLeft.Text = (string)newValue;
            }
        );

        static BindableProperty inputUnitsRightProperty = BindableProperty.Create(
            nameof(Label.Text),
            typeof(string),
            typeof(FuriousStatsGrid),
            string.Empty,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var prop = (FuriousStatsGrid)bindable;
                prop.InputUnitsLabelRight.Text = (string)newValue;
            }
        );

        static BindableProperty inputUnitsTopProperty = BindableProperty.Create(
            nameof(Label.Text),
            typeof(string),
            typeof(FuriousStatsGrid),
            string.Empty,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var prop = (FuriousStatsGrid)bindable;
                prop.InputUnitsLabelTop.Text = (string)newValue;
            }
        );

        static BindableProperty inputValueLeftProperty = BindableProperty.Create(
            nameof(Label.Text),
            typeof(string),
            typeof(FuriousStatsGrid),
            string.Empty,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var prop = (FuriousStatsGrid)bindable;
                prop.InputValueLabelLeft.Text = (string)newValue;
            }
        );

        static BindableProperty inputValueRightProperty = BindableProperty.Create(
            nameof(Label.Text),
            typeof(string),
            typeof(FuriousStatsGrid),
            string.Empty,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var prop = (FuriousStatsGrid)bindable;
                prop.InputValueLabelRight.Text = (string)newValue;
            }
        );

        static BindableProperty inputValueTopProperty = BindableProperty.Create(
            nameof(Label.Text),
            typeof(string),
            typeof(FuriousStatsGrid),
            string.Empty,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var prop = (FuriousStatsGrid)bindable;
                prop.InputValueLabelTop.Text = (string)newValue;
            }
        );

        /// <summary>
        /// These read-only accessors return the static instances created above, for use with
        /// SetValue or SetBinding on this grid.
        /// </summary>
        public static BindableProperty InputUnitsLeftProperty => inputUnitsLeftProperty;

        public static BindableProperty InputUnitsRightProperty => inputUnitsRightProperty;

        public static BindableProperty InputUnitsTopProperty => inputUnitsTopProperty;

        public static BindableProperty InputValueLeftProperty => inputValueLeftProperty;

        public static BindableProperty InputValueRightProperty => inputValueRightProperty;

        public static BindableProperty InputValueTopProperty => inputValueTopProperty;
    }
}
