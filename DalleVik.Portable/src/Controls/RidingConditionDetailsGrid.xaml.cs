/*
 * Builds a picker for riding-condition lifetime in code: a title row, a row with min, current and
 * max labels, a slider row and a one-unit border row. The slider and the current-value label both
 * bind to this control's own RidingConditionLifetime. Dragging writes the value back two-way, and
 * the label's text, visibility and horizontal position are recomputed from it. The slider's
 * DragCompletedCommand is bound to this control's DragCompletedCommand, so a bound command runs
 * when a drag ends.
 */
namespace DalleVik.Portable.Controls
{
    using System;
    using System.Windows.Input;
    using DalleVik.Portable.Effects;
    using Xamarin.Forms;

    /// <summary>
    /// A grid that displays controls for changing riding condition lifetime.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.Grid" />
    public class RidingConditionDetailsGrid : Grid
    {
        /// <summary>
        /// Identifies the <see cref="DragCompletedCommand"/> bindable property.
        /// </summary>
        public static readonly BindableProperty DragCompletedCommandProperty = BindableProperty.Create(
            nameof(DragCompletedCommand),
            typeof(ICommand),
            typeof(RidingConditionDetailsGrid)
        );

        /// <summary>
        /// Identifies the <see cref="RidingConditionLifetime"/> bindable property.
        /// </summary>
        public static readonly BindableProperty RidingConditionLifetimeProperty = BindableProperty.Create(
            nameof(RidingConditionLifetime),
            typeof(double),
            typeof(RidingConditionDetailsGrid),
            48.0,
            BindingMode.TwoWay);

        private const double LabelCenter = 44.0;
        private const double SliderPadding = 28.0;

        /// <summary>
        /// The slider range, in hours.
        /// </summary>
        private const double MinSliderTime = 2;
        private const double MaxSliderTime = 168;
        /// <summary>
        /// The current label is shown only strictly between these hours.
        /// </summary>
        private const double MinLabelTime = 30;
        private const double MaxLabelTime = 138;

        /// <summary>
        /// Gets or sets the drag completed command.
        /// </summary>
        public ICommand DragCompletedCommand
        {
            get => (ICommand)GetValue(DragCompletedCommandProperty);
            set
            {
                // object.Equals skips SetValue and the notification when the same command is
                // assigned again.
                if (object.Equals(DragCompletedCommand, value))
                {
                    return;
                }

                SetValue(DragCompletedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the riding condition lifetime, from 2 to 168 hours. This is a bindable property.
        /// </summary>
        public double RidingConditionLifetime
        {
            get => (double)GetValue(RidingConditionLifetimeProperty);
            set
            {
                // This is an exact double comparison, so a value that differs by any amount is
                // written.
                if (RidingConditionLifetime == value)
                {
                    return;
                }

                SetValue(RidingConditionLifetimeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RidingConditionDetailsGrid"/> class.
        /// </summary>
        public RidingConditionDetailsGrid()
        {
            {
                VerticalOptions = LayoutOptions.FillAndExpand;
                HorizontalOptions = LayoutOptions.FillAndExpand;
                RowSpacing = 0;
                ColumnSpacing = 0;
                Padding = new Thickness(0, 0);
                BackgroundColor = Color.White;
                // The first three rows share height by star weights 26:25:40, and a final 1-unit
                // row holds the border line.
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(26, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(25, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(40, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                };
                // The two side columns are equal and fixed, which keeps the middle column centered
                // on the slider. A zero translation of the current label therefore lines up with
                // the slider's midpoint.
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(88, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(88, GridUnitType.Absolute) },
                };

                var sliderControl = new Label
                {
                    Text = StringResources.RidingConditionSliderText,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.End,
                    FontFamily = CustomFontFamily.DefaultLabel,
                };

                var minLabel = new Label
                {
                    Text = StringResources.RidingConditionMinTime,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.End,
                    FontFamily = CustomFontFamily.DefaultLabel,
                };

                var maxLabel = new Label
                {
                    Text = StringResources.RidingConditionMaxTime,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.End,
                    FontFamily = CustomFontFamily.DefaultLabel,
                };

                var currentLabel = new Label
                {
                    Text = string.Empty,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontFamily = CustomFontFamily.DefaultLabel,
                };

                // The initial Value of 48 matches the bindable property's default.
                var slider = new Slider
                {
                    Maximum = MaxSliderTime,
                    Minimum = MinSliderTime,
                    Value = 48,
                    TranslationY = -4.0,
                };

                slider.Effects.Add(new TintColorSliderEffect());
                slider.Margin = new Thickness(SliderPadding, 0);
                // With the control itself as binding context, the paths below name its own
                // properties; the TwoWay Value binding writes slider moves into
                // RidingConditionLifetime.
                slider.BindingContext = this;
                slider.SetBinding(Slider.ValueProperty, nameof(RidingConditionLifetime), BindingMode.TwoWay);
                slider.SetBinding(Slider.DragCompletedCommandProperty, nameof(DragCompletedCommand), BindingMode.TwoWay);

                currentLabel.BindingContext = this;
                // Below 48 the text is whole hours, so 30.4 gives "30" plus the hours
                // abbreviation. From 48 up it is days rounded to a whole number, so 100 / 24 =
                // 4.17 gives "4".
                currentLabel.SetBinding(
                    Label.TextProperty,
                    nameof(RidingConditionLifetime),
                    BindingMode.Default,
                    new SourceToTargetTypeConverter<double, string>(t => t < 48.0 ? $"{t.ToString("0")} {StringResources.UnitsHoursAbbreviation}" : $"{(t / 24.0).ToString("0")} {StringResources.UnitsDays}"));
                // The label is hidden at or below 30 hours and at or above 138 hours.
                currentLabel.SetBinding(
                    IsVisibleProperty,
                    nameof(RidingConditionLifetime),
                    BindingMode.Default,
                    new SourceToTargetTypeConverter<double, bool>(t => t > MinLabelTime && t < MaxLabelTime));
                // Maps the value to an offset from the middle of the track, scaled by slider.Width
                // - slider.Height. At t = 85 the factor is 83 / 166 - 0.5 = 0, so the label is
                // centered; t = 2 gives -0.5 and t = 168 gives +0.5. The slider's size is read
                // only when the value changes, so a resize alone does not move the label.
                currentLabel.SetBinding(
                    TranslationXProperty,
                    nameof(RidingConditionLifetime),
                    BindingMode.Default,
                    new SourceToTargetTypeConverter<double, double>(t => ((Math.Max(t - MinSliderTime, 0.0) / (MaxSliderTime - MinSliderTime)) - 0.5) * (slider.Width - slider.Height)));

                var borderLine = new BorderLine();

                // The title spans all three columns on the top row.
                Children.Add(sliderControl, 0, 0);
                SetColumnSpan(sliderControl, 3);

                // Row 1 puts the min label on the left, the current label in the middle and the
                // max label on the right.
                Children.Add(minLabel, 0, 1);
                Children.Add(currentLabel, 1, 1);
                Children.Add(maxLabel, 2, 1);

                Children.Add(slider, 0, 2);
                SetColumnSpan(slider, 3);

                // The border fills the 1-unit last row across all three columns.
                Children.Add(borderLine, 0, 3);
                SetColumnSpan(borderLine, 3);
            }
        }
    }
}
