/*
 * Draws one stop as a colored numbered circle on a SkiaSharp canvas, optionally with a smaller
 * second circle overlapping its right side. Each of the four bindable properties calls
 * UpdateDisplay when it changes. UpdateDisplay derives the private display fields and width
 * requests, then invalidates the canvas. OnPaintSurface reads those fields and calls
 * DrawStopCircle once or twice. IsNestedDisplay is a plain property that neither updates the
 * display nor redraws, so a change shows only on the next repaint raised by something else.
 */
namespace DalleVik.Portable.Controls
{
    using System;
    using Splat;
    using SkiaSharp;
    using Xamarin.Forms;
    using Essentials = Xamarin.Essentials;
    using SkiaSharp.Views.Forms;
    using Extensions = SkiaSharp.Views.Forms.Extensions;

    /// <summary>
    /// A Grid for displaying a standalone or nested stop color swatch + text.
    /// </summary>
    /// <seealso cref="Splat.IEnableLogger" />
    /// <seealso cref="Xamarin.Forms.Grid" />
    public partial class RideStopDisplay : Grid, IEnableLogger
    {
        /// <summary>Identifies the <see cref="StopNumberText"/> bindable property.</summary>
        public static readonly BindableProperty StopNumberTextProperty = BindableProperty.Create(
            nameof(StopNumberText),
            typeof(string),
            typeof(RideStopDisplay),
            default(string),
            propertyChanged: SomethingChanged);

        /// <summary>Identifies the <see cref="SecondStopNumberText"/> bindable property.</summary>
        public static readonly BindableProperty SecondStopNumberTextProperty = BindableProperty.Create(
            nameof(SecondStopNumberText),
            typeof(string),
            typeof(RideStopDisplay),
            default(string),
            propertyChanged: SomethingChanged);

        /// <summary>Identifies the <see cref="HasMoreThanTwo"/> bindable property.</summary>
        public static readonly BindableProperty HasMoreThanTwoProperty = BindableProperty.Create(
            nameof(HasMoreThanTwo),
            typeof(bool),
            typeof(RideStopDisplay),
            default(bool),
            propertyChanged: SomethingChanged);

        /// <summary>Identifies the <see cref="StopColor"/> bindable property.</summary>
        public static readonly BindableProperty StopColorProperty = BindableProperty.Create(
            nameof(StopColor),
            typeof(Color),
            typeof(RideStopDisplay),
            ColorPalette.PrimaryAppColor,
            propertyChanged: SomethingChanged);

        /// <summary>
        /// Font sizes are in device-independent units; DrawStopCircle multiplies them by the
        /// display density to get the Skia text size.
        /// </summary>
        private const float StopNumberFontSize = 15.0f;
        private const float SecondStopNumberFontSize = 12.0f;
        /// <summary>
        /// The nested second circle is always drawn at a fixed 18 units, whatever the first
        /// circle's size.
        /// </summary>
        private const float SecondStopDiameter = 18.0f;
        /// <summary>
        /// SingleWidth is requested for one circle and NestedWidth when a second circle is shown;
        /// the nested value is also used as the minimum height.
        /// </summary>
        private const double SingleWidth = 24.0;
        private const double NestedWidth = 33.0;
        /// <summary>
        /// Read only at paint time; changing it does not invalidate the canvas.
        /// </summary>
        private bool _isNestedDisplay = false;
        /// <summary>
        /// These are derived by UpdateDisplay from the bindable properties and read by
        /// OnPaintSurface; they are not bindable themselves.
        /// </summary>
        private string _displayStopNumberText;
        private string _displaySecondStopNumberText;
        private bool _isSecondPlus;
        private bool _showSecondStop;
        /// <summary>
        /// Reset on every paint to 24 when StopNumberText has text, otherwise 16; it also decides
        /// where the second circle starts.
        /// </summary>
        private float _stopDiameter = 24.0f;

        /// <summary>
        /// Initializes a new instance of the <see cref="RideStopDisplay" /> class.
        /// </summary>
        public RideStopDisplay()
        {
            // The handler is attached after InitializeComponent because StopBackground is the
            // canvas created from the XAML.
            InitializeComponent();
            StopBackground.PaintSurface += OnPaintSurface;
        }

        /// <summary>
        /// Gets or sets the stop number text. This is a bindable property.
        /// </summary>
        /// <value>The stop number text.</value>
        public string StopNumberText
        {
            get => (string)GetValue(StopNumberTextProperty);
            set
            {
                // The ordinal comparison skips SetValue and the change notification when the text
                // is unchanged; real changes still reach the property's changed callback through
                // SetValue.
                if (string.Equals(StopNumberText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(StopNumberTextProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a second stop to display next to the first. This is a bindable property.
        /// </summary>
        public string SecondStopNumberText
        {
            get => (string)GetValue(SecondStopNumberTextProperty);
            set
            {
                if (string.Equals(SecondStopNumberText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(SecondStopNumberTextProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether there exists more than two stops.
        /// </summary>
        public bool HasMoreThanTwo
        {
            get => (bool)GetValue(HasMoreThanTwoProperty);
            set
            {
                if (HasMoreThanTwo == value)
                {
                    return;
                }

                SetValue(HasMoreThanTwoProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the stop color.
        /// </summary>
        public Color StopColor
        {
            get => (Color)GetValue(StopColorProperty);
            set
            {
                if (StopColor == value)
                {
                    return;
                }

                SetValue(StopColorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is nested display.
        /// </summary>
        public bool IsNestedDisplay
        {
            // Backed by a field rather than a bindable property, so it cannot be bound and does
            // not call UpdateDisplay.
            get => _isNestedDisplay;
            set
            {
                if (_isNestedDisplay == value)
                {
                    return;
                }

                _isNestedDisplay = value;
                OnPropertyChanged();
            }
        }

        private string DisplayStopNumberText
        {
            get => _displayStopNumberText;

            set
            {
                if (string.Equals(_displayStopNumberText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displayStopNumberText = value;
                OnPropertyChanged();
            }
        }

        private string DisplaySecondStopNumberText
        {
            get => _displaySecondStopNumberText;

            set
            {
                if (string.Equals(_displaySecondStopNumberText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displaySecondStopNumberText = value;
                OnPropertyChanged();
            }
        }

        private bool IsSecondPlus
        {
            get => _isSecondPlus;
            set
            {
                if (_isSecondPlus == value)
                {
                    return;
                }

                _isSecondPlus = value;
                OnPropertyChanged();
            }
        }

        private bool ShowSecondStop
        {
            get => _showSecondStop;
            set
            {
                if (_showSecondStop == value)
                {
                    return;
                }

                _showSecondStop = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Turns the bindable inputs into what is painted, in priority order: more than two stops
        /// first, then a non-empty second stop, then a single stop.
        /// </summary>
        private void UpdateDisplay()
        {
            try
            {
                // With more than two stops, the first circle shows a fixed "3" and the second
                // circle shows a plus; SecondStopNumberText is ignored and
                // DisplaySecondStopNumberText keeps its previous value.
                if (HasMoreThanTwo)
                {
                    DisplayStopNumberText = "3";
                    ShowSecondStop = true;
                    IsSecondPlus = true;
                    MinimumWidthRequest = NestedWidth;
                    WidthRequest = NestedWidth;
                    MinimumHeightRequest = NestedWidth;
                }
                else
                {
                    DisplayStopNumberText = StopNumberText;
                    // A null or empty second text both mean a single stop.
                    if (!string.IsNullOrEmpty(SecondStopNumberText))
                    {
                        ShowSecondStop = true;
                        DisplaySecondStopNumberText = SecondStopNumberText;
                        MinimumWidthRequest = NestedWidth;
                        WidthRequest = NestedWidth;
                        MinimumHeightRequest = NestedWidth;
                    }
                    else
                    {
                        // The single case narrows the width but leaves MinimumHeightRequest as an
                        // earlier nested state set it.
                        ShowSecondStop = false;
                        MinimumWidthRequest = SingleWidth;
                        WidthRequest = SingleWidth;
                    }
                }

                // Changes reach the screen only through this invalidation, which raises
                // PaintSurface and so OnPaintSurface.
                StopBackground.InvalidateSurface();
            }
            catch (Exception ex)
            {
                // Any exception from the update is logged through Splat and swallowed, so a
                // property change never throws back into the setter or binding.
                this.Log().Error(ex, "Handled exception updating display (SKCanvasView.InvalidateSurface?).");
            }
        }

        /// <summary>
        /// Repaints from scratch on each PaintSurface: it clears, draws the first circle, then
        /// overlays the second only when both IsNestedDisplay and ShowSecondStop are set.
        /// </summary>
        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();
            // An empty first stop shrinks the circle from 24 to 16 units.
            _stopDiameter = !string.IsNullOrEmpty(StopNumberText) ? 24.0f : 16.0f;
            if (!string.IsNullOrEmpty(StopNumberText))
            {
                DrawStopCircle(canvas, RideStopDisplay.StopNumberFontSize, 0, 0, _stopDiameter, DisplayStopNumberText, IsNestedDisplay, false, false);
            }
            else
            {
                // Without first-stop text, the smaller circle is pushed down and right by a
                // quarter of its diameter, whatever IsNestedDisplay says. DisplayStopNumberText is
                // still drawn, so with HasMoreThanTwo it shows "3".
                DrawStopCircle(canvas, RideStopDisplay.StopNumberFontSize, 0, 0, _stopDiameter, DisplayStopNumberText, true, false, true);
            }

            if (IsNestedDisplay && ShowSecondStop)
            {
                // The second circle starts 8 units before the first circle's right edge: x is 24 -
                // 9 + 1 = 16 for a 24 circle, or 8 for a 16 circle. It is never offset vertically.
                DrawStopCircle(canvas, SecondStopNumberFontSize, (_stopDiameter - 9) + 1f, 0, SecondStopDiameter, DisplaySecondStopNumberText, false, IsSecondPlus);
            }
        }

        /// <summary>
        /// Draws one stop at (x, y) in units: a white disc, then a StopColor disc 3 pixels smaller
        /// in radius, then either a white plus or the centered text. The offset flags move the
        /// circles by a quarter of the diameter.
        /// </summary>
        private void DrawStopCircle(SKCanvas canvas, float fontSize, float x, float y, float diameter, string stopText, bool shouldOffsetVertical, bool isPlus, bool shouldOffSetHorizontal = false)
        {
            // Density converts units to canvas pixels; at density 2 a 24 diameter becomes 48
            // pixels and x = 16 becomes 32.
            var displayInfo = Essentials.DeviceDisplay.MainDisplayInfo;
            var scale = (float)displayInfo.Density;
            var scaledDiameter = diameter * scale;

            x *= scale;
            y *= scale;

            var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = ColorPalette.White.ToSKColor(),
                IsAntialias = true,
            };

            // For that 48-pixel circle at y = 0 the center is 24, or 36 with the vertical offset
            // of 12.
            var verticalCenter = scaledDiameter / 2.0f + y;
            var verticalOffset = scaledDiameter / 4.0f;
            if (shouldOffsetVertical)
            {
                verticalCenter += verticalOffset;
            }

            var horizontalCenter = scaledDiameter / 2.0f + x;
            var horizontalOffset = scaledDiameter / 4.0f;
            if (shouldOffSetHorizontal)
            {
                horizontalCenter += horizontalOffset;
            }

            canvas.DrawCircle(horizontalCenter, verticalCenter, scaledDiameter / 2.0f, paint);
            paint.Color = StopColor.ToSKColor();
            // The 3 is in pixels, not scaled, so the white ring stays 3 pixels wide at any
            // density.
            canvas.DrawCircle(horizontalCenter, verticalCenter, (scaledDiameter / 2.0f) - 3.0f, paint);

            paint.Style = SKPaintStyle.Stroke;
            paint.Color = ColorPalette.White.ToSKColor();
            // The plus's stroke width is also in unscaled pixels.
            paint.StrokeWidth = 5.0f;

            // The plus arms run from a quarter to three quarters of the diameter through (diameter
            // / 2 + x, diameter / 2 + y); neither offset flag moves them.
            if (isPlus)
            {
                canvas.DrawLine((scaledDiameter / 2.0f) + x, (scaledDiameter / 4.0f) + y, (scaledDiameter / 2.0f) + x, scaledDiameter - (scaledDiameter / 4.0f) + y, paint);
                canvas.DrawLine((scaledDiameter / 4.0f) + x, (scaledDiameter / 2.0f) + y, scaledDiameter - (scaledDiameter / 4.0f) + x, (scaledDiameter / 2.0f) + y, paint);
            }
            else
            {
                // Text is filled with fake bold, and IsStroke false undoes the stroke style set
                // just above.
                paint.FakeBoldText = true;
                paint.IsStroke = false;
                paint.TextSize = fontSize * (float)Essentials.DeviceDisplay.MainDisplayInfo.Density;
                var textBounds = default(SKRect);
                // Null text leaves only the two discs.
                if (stopText != null)
                {
                    paint.MeasureText(stopText, ref textBounds);
                    // Subtracting the midpoint of the measured bounds centers the glyph box
                    // itself, not the baseline, on the circle. The vertical offset is added to
                    // match the circle, but the horizontal offset is not applied to text.
                    float textY = (scaledDiameter / 2.0f) - textBounds.MidY + y;

                    if (shouldOffsetVertical)
                    {
                        textY += verticalOffset;
                    }

                    canvas.DrawText(stopText, (scaledDiameter / 2.0f) - textBounds.MidX + x, textY, paint);
                }
            }
        }

        /// <summary>
        /// One changed callback serves all four bindable properties; the cast holds because each of
        /// them is registered on RideStopDisplay.
        /// </summary>
        private static void SomethingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RideStopDisplay)bindable).UpdateDisplay();
        }
    }
}
