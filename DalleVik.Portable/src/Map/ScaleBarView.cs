/*
 * Draws a map scale bar: a translucent box whose width stands for a round ground distance, with
 * that distance written over it. The distance comes from one of two fixed ascending tables, US
 * feet and miles or metric meters and kilometers, chosen by UseMetricUnits. Construction and each
 * change of units or MetersPerPixel run UpdateView. UpdateView takes the largest entry shorter
 * than the view's width in meters and sizes the bar to it.
 */
using DalleVik.Portable.Models.Units;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalleVik.Portable.Map
{
    /// <summary>
    /// Pairs a round count and unit with the matching Distance, so the scale bar can compare it in
    /// meters and print it as text.
    /// </summary>
    public class ScaleBarDenomination
    {
        /// <summary>
        /// Suffixes used by ToString; it covers the same four units the constructor accepts.
        /// </summary>
        static Dictionary<ScaleBarUnits, string> prettyUnits = new Dictionary<ScaleBarUnits, string>()
        {
            {ScaleBarUnits.Feet, "ft"}, {ScaleBarUnits.Miles, "mi"}, {ScaleBarUnits.Meters, "m"}, {ScaleBarUnits.Kilometers, "km"}
        };

        public int Quantity { get; private set; }
        public ScaleBarUnits Units { get; private set; }
        public Distance Distance { get; private set; }

        public ScaleBarDenomination(int quantity, ScaleBarUnits units)
        {
            Quantity = quantity;
            Units = units;
            // Converts once at construction; any other unit value throws ArgumentException, so
            // every instance carries a Distance.
            switch (units)
            {
                case ScaleBarUnits.Feet:
                    Distance = Distance.InFeet(quantity);
                    break;
                case ScaleBarUnits.Miles:
                    Distance = Distance.InStatuteMiles(quantity);
                    break;
                case ScaleBarUnits.Meters:
                    Distance = Distance.InMeters((double)quantity);
                    break;
                case ScaleBarUnits.Kilometers:
                    Distance = Distance.InKilometers(quantity);
                    break;
                default:
                    throw new ArgumentException($"Invalid distance units: {units}");
            }
        }

        /// <summary>
        /// Joins without a space, e.g. 30 and Feet give "30ft".
        /// </summary>
        public override string ToString() => Quantity.ToString() + prettyUnits[Units];
    }

    /// <summary>
    /// Displays a scale bar
    /// 
    /// This elements needs to be updated manually by setting the MetersPerPixel property
    /// when the map's zoom or pitch angle changes.
    /// As for the width, in order to be able to determine that,
    /// it must be configured as part of a parent hosted in the layout.
    /// 
    /// This is a simple example how it is intended to be used within an XF Grid:
    /// 
    /// <local:ScaleBarView MetersPerPixel=“1.48”
    ///						UseMetricUnits=“true” />
    /// </summary>
    public class ScaleBarView : ContentView
    {
        /// <summary>
        /// Must stay sorted by increasing distance, because UpdateView scans from the end and keeps
        /// the first entry that fits, so order decides which one is found. 3000 ft, about 914 m,
        /// stays below 1 mi, about 1609 m.
        /// </summary>
        static readonly ScaleBarDenomination[] UsDenominations = new ScaleBarDenomination[]
        {
            new ScaleBarDenomination(5, ScaleBarUnits.Feet),
            new ScaleBarDenomination(10, ScaleBarUnits.Feet),
            new ScaleBarDenomination(20, ScaleBarUnits.Feet),
            new ScaleBarDenomination(30, ScaleBarUnits.Feet),
            new ScaleBarDenomination(50, ScaleBarUnits.Feet),
            new ScaleBarDenomination(100, ScaleBarUnits.Feet),
            new ScaleBarDenomination(200, ScaleBarUnits.Feet),
            new ScaleBarDenomination(300, ScaleBarUnits.Feet),
            new ScaleBarDenomination(500, ScaleBarUnits.Feet),
            new ScaleBarDenomination(1000, ScaleBarUnits.Feet),
            new ScaleBarDenomination(2000, ScaleBarUnits.Feet),
            new ScaleBarDenomination(3000, ScaleBarUnits.Feet),
            new ScaleBarDenomination(1, ScaleBarUnits.Miles),
            new ScaleBarDenomination(2, ScaleBarUnits.Miles),
            new ScaleBarDenomination(3, ScaleBarUnits.Miles),
            new ScaleBarDenomination(5, ScaleBarUnits.Miles),
            new ScaleBarDenomination(10, ScaleBarUnits.Miles),
            new ScaleBarDenomination(20, ScaleBarUnits.Miles),
            new ScaleBarDenomination(30, ScaleBarUnits.Miles),
            new ScaleBarDenomination(50, ScaleBarUnits.Miles),
            new ScaleBarDenomination(100, ScaleBarUnits.Miles),
            new ScaleBarDenomination(200, ScaleBarUnits.Miles),
            new ScaleBarDenomination(300, ScaleBarUnits.Miles),
            new ScaleBarDenomination(500, ScaleBarUnits.Miles),
            new ScaleBarDenomination(1000, ScaleBarUnits.Miles),
            new ScaleBarDenomination(2000, ScaleBarUnits.Miles),
            new ScaleBarDenomination(3000, ScaleBarUnits.Miles)
        };

        /// <summary>
        /// Same ascending rule as the US table; 500 m comes before 1 km.
        /// </summary>
        static readonly ScaleBarDenomination[] MetricDenominations = new ScaleBarDenomination[]
        {
            new ScaleBarDenomination(1, ScaleBarUnits.Meters),
            new ScaleBarDenomination(2, ScaleBarUnits.Meters),
            new ScaleBarDenomination(3, ScaleBarUnits.Meters),
            new ScaleBarDenomination(5, ScaleBarUnits.Meters),
            new ScaleBarDenomination(10, ScaleBarUnits.Meters),
            new ScaleBarDenomination(20, ScaleBarUnits.Meters),
            new ScaleBarDenomination(30, ScaleBarUnits.Meters),
            new ScaleBarDenomination(50, ScaleBarUnits.Meters),
            new ScaleBarDenomination(100, ScaleBarUnits.Meters),
            new ScaleBarDenomination(200, ScaleBarUnits.Meters),
            new ScaleBarDenomination(300, ScaleBarUnits.Meters),
            new ScaleBarDenomination(500, ScaleBarUnits.Meters),
            new ScaleBarDenomination(1, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(2, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(3, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(5, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(10, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(20, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(30, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(50, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(100, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(200, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(300, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(500, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(1000, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(2000, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(3000, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(5000, ScaleBarUnits.Kilometers),
            new ScaleBarDenomination(10000, ScaleBarUnits.Kilometers)
        };

        /// <summary>
        /// The propertyChanged callback reruns the table choice when the value arrives through a
        /// binding or SetValue, paths that skip the setter below.
        /// </summary>
        public static readonly BindableProperty UseMetricUnitsProperty = BindableProperty.Create(
            nameof(UseMetricUnits), typeof(bool), typeof(ScaleBarView), default(bool), BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ScaleBarView)bindable).UpdateDenominations());

        /// <summary>
        /// Turns on or off metric units
        /// </summary>
        public bool UseMetricUnits
        {
            get { return (bool)GetValue(UseMetricUnitsProperty); }
            set
            {
                // Returning on an equal value skips a redraw and a change notification when
                // nothing changed.
                if (UseMetricUnits == value) return;
                SetValue(UseMetricUnitsProperty, value);
                UpdateDenominations();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// As with the unit property, a change from any path reruns UpdateView through this
        /// callback.
        /// </summary>
        public static readonly BindableProperty MetersPerPixelProperty = BindableProperty.Create(
            nameof(MetersPerPixel), typeof(double), typeof(ScaleBarView), default(double), BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ScaleBarView)bindable).UpdateView());

        public double MetersPerPixel
        {
            get { return (double)GetValue(MetersPerPixelProperty); }
            set
            {
                // Exact double comparison, so any difference, however small, triggers a redraw.
                if (MetersPerPixel == value) return;
                SetValue(MetersPerPixelProperty, value);
                UpdateView();
                OnPropertyChanged();
            }
        }

        BoxView scaleBar;
        Label scaleLabel;
        /// <summary>
        /// Points at one of the two static tables, which are shared and not changed here.
        /// </summary>
        ScaleBarDenomination[] denominations;

        public ScaleBarView()
        {
            scaleLabel = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(3, 0),
                InputTransparent = true,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // Start alignment lets WidthRequest set the bar's length from the left edge instead of
            // stretching it across the column.
            scaleBar = new BoxView
            {
                BackgroundColor = Color.Black,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 0.5,
                Margin = new Thickness(0),
                InputTransparent = true,
            };

            // Both children share cell 0,0 of a single star column, so the label is drawn over the
            // bar. InputTransparent on all three keeps them from taking touch input.
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                InputTransparent = true,
                Children = { { scaleBar, 0, 0 }, { scaleLabel, 0, 0 } }
            };
            // Runs once so a table is set before the first redraw; UseMetricUnits is still false
            // here, so the US table is chosen.
            UpdateDenominations();
        }

        void UpdateDenominations()
        {
            // Swapping the table is not enough by itself; UpdateView must run so that the label
            // and bar match the new units.
            denominations = UseMetricUnits ? MetricDenominations : UsDenominations;
            UpdateView();
        }

        void UpdateView()
        {
            // Ground distance covered by the full view width, e.g. Width 200 and MetersPerPixel
            // 1.48 give 296 m.
            var screenScale = Width * MetersPerPixel;
            ScaleBarDenomination bestDenomination = null;
            Distance distance;
            int i;
            // Walks from the largest entry down and stops at the first one shorter than
            // screenScale: with 296 m in the metric table, 300 m fails and 200 m is kept. If none
            // passes, for example while Width is not yet positive, the loop ends on the first and
            // smallest entry.
            for (i = denominations.Length - 1; i >= 0; i--)
            {
                bestDenomination = denominations[i];
                distance = bestDenomination.Distance;
                if (distance.Meters < screenScale)
                    break;
            }

            // bestDenomination stays null only when the table is empty.
            if (bestDenomination == null)
            {
                IsVisible = false;
                return;
            }
            scaleLabel.Text = bestDenomination.ToString();
            distance = bestDenomination.Distance;
            // Bar width in pixels: 200 m at 1.48 m per pixel gives about 135 pixels.
            var length = distance.Meters / MetersPerPixel;
            // A MetersPerPixel of zero gives infinity and a NaN input gives NaN. Either way the
            // bar is hidden, while the label keeps the text set above.
            if (double.IsNaN(length) || double.IsInfinity(length))
            {
                scaleBar.IsVisible = false;
                return;
            }
            // Set again here because an earlier call may have hidden the bar.
            scaleBar.IsVisible = true;
            scaleBar.WidthRequest = length;
        }
    }
}
