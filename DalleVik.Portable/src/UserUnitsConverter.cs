/*
 * Turns stored quantities into display text in imperial or metric units, and reads typed distances
 * back. Every path goes through Measure, which returns the display number and unit label for a
 * value, a UserUnits kind and the metric choice. Convert then formats that number with the current
 * culture and returns all or part of the text. The static helpers always read
 * ModelBase.StaticUseMetricUnits.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>
    /// Which quantity a value is and the imperial/metric unit pair it is shown in.
    /// </summary>
    public enum UserUnits
    {
        /// <summary>
        /// Shown in miles or kilometers by Measure's default branch.
        /// </summary>
        MiKm,
        /// <summary>
        /// MilesKilometers has no case in Measure, so it falls to the default branch and is shown
        /// like MiKm.
        /// </summary>
        MilesKilometers,
        /// <summary>
        /// Also has no case in Measure, so it falls to the default branch and gives miles or
        /// kilometers.
        /// </summary>
        ImperialLight,
        /// <summary>
        /// Always kilometers, even when imperial units are chosen.
        /// </summary>
        Kilometers,
        Ftm,
        InCm,
        MphKph,
        /// <summary>
        /// Handled exactly like MphKph.
        /// </summary>
        Mphkph,
        PsiKpa,
        oFoC,
        /// <summary>
        /// Converted like oFoC, but labelled with a bare degree sign.
        /// </summary>
        oo,
        AcresHectares,
        /// <summary>
        /// Picks the largest unit the area reaches: square miles, acres or square feet, or else
        /// square kilometers, hectares or square meters.
        /// </summary>
        SqMiAndAcresOrSqKmAndHectaresOrSqFtAndSqMeters
    }

    public enum UserUnitsDisplay
    {
        NumberAndUnits,
        NumberOnly,
        UnitsOnly,
        WholeNumberOnly,
        FractionalNumberOnly
    }

    /// <summary>
    /// Shows a quantity in the user's units (ModelBase.StaticUseMetricUnits, or a bool converter parameter). Plain numbers are
    /// read in the base unit of their quantity: meters, kPa, square meters, acres for AcresHectares.
    /// </summary>
    public class UserUnitsConverter : IValueConverter
    {
        /// <summary>
        /// Exact international definitions. SquareMetersPerSquareMile is MetersPerMile squared:
        /// 1609.344² = 2589988.110336.
        /// </summary>
        const double MetersPerMile = 1609.344, MetersPerFoot = 0.3048, SquareMetersPerAcre = 4046.8564224, SquareMetersPerSquareMile = 2589988.110336;

        readonly UserUnits units;
        readonly string format;
        readonly string nullValue;
        readonly UserUnitsDisplay displayOption;

        /// <summary>
        /// The default "F1" format gives one decimal place. A null value yields nullValue, which
        /// defaults to the empty string.
        /// </summary>
        public UserUnitsConverter(UserUnits units, string format = "F1", string nullValue = "", UserUnitsDisplay displayOption = UserUnitsDisplay.NumberAndUnits)
        {
            this.units = units;
            this.format = format;
            this.nullValue = nullValue;
            this.displayOption = displayOption;
        }

        public UserUnitsConverter(UserUnits units, string format, UserUnitsDisplay displayOption) : this(units, format, string.Empty, displayOption)
        {
        }

        /// <summary>
        /// Feet or meters, rounded to whole numbers.
        /// </summary>
        public static UserUnitsConverter CreateForElevation() => new UserUnitsConverter(UserUnits.Ftm, "F0");

        /// <summary>
        /// Miles or kilometers, with one decimal place.
        /// </summary>
        public static UserUnitsConverter CreateForDistance() => new UserUnitsConverter(UserUnits.MiKm, "F1");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return nullValue;

            // A bool converter parameter overrides the global setting; a parameter of any other
            // type is ignored.
            var metric = parameter is bool useMetric ? useMetric : ModelBase.StaticUseMetricUnits;
            var (number, unit) = Measure(value, units, metric);
            var text = number.ToString(format, CultureInfo.CurrentCulture);
            // Finds the culture's decimal separator in the formatted text, so the whole and
            // fractional parts can be split there. For example, "12.5" becomes "12" and ".5". With
            // "F0" there is no separator, so the whole part is the full text and the fractional
            // part is empty.
            var separator = text.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StringComparison.Ordinal);

            switch (displayOption)
            {
                case UserUnitsDisplay.NumberOnly: return text;
                case UserUnitsDisplay.UnitsOnly: return unit;
                case UserUnitsDisplay.WholeNumberOnly: return separator < 0 ? text : text.Substring(0, separator);
                case UserUnitsDisplay.FractionalNumberOnly: return separator < 0 ? string.Empty : text.Substring(separator);
                default: return Join(text, unit);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static string Number(object value, UserUnits units, string format = "F1")
        {
            // Returns null rather than nullValue for a null input.
            return value == null ? null : Measure(value, units, ModelBase.StaticUseMetricUnits).Number.ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Measures zero only to get the label. For the area kind, zero falls to the smallest unit,
        /// "sq m" or "sq ft".
        /// </summary>
        public static string Units(UserUnits units) => Measure(0d, units, ModelBase.StaticUseMetricUnits).Unit;

        public static string NumberAndUnits(object value, UserUnits units, string format = "F1")
        {
            if (value == null)
                return null;
            var (number, unit) = Measure(value, units, ModelBase.StaticUseMetricUnits);
            return Join(number.ToString(format, CultureInfo.CurrentCulture), unit);
        }

        /// <summary>
        /// Reads a distance typed in the user's units (miles or kilometers for MiKm, feet or meters for Ftm, ...).
        /// </summary>
        public static bool TryParse(string text, UserUnits units, out Distance distance)
        {
            distance = default(Distance);
            if (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var number))
                return false;

            // The number of display units per meter. For imperial MiKm this is 1/1609.344, so a
            // typed 2 gives 2 / (1/1609.344) = 3218.688 m.
            var perMeter = Measure(1d, units, ModelBase.StaticUseMetricUnits).Number;
            distance = Distance.InMeters(number / perMeter);
            return true;
        }

        /// <summary>
        /// An empty unit leaves the number on its own, with no trailing space.
        /// </summary>
        static string Join(string number, string unit) => string.IsNullOrEmpty(unit) ? number : number + " " + unit;

        static (double Number, string Unit) Measure(object value, UserUnits units, bool metric)
        {
            switch (units)
            {
                case UserUnits.Kilometers:
                    return (Meters(value) / 1000, "km");
                case UserUnits.Ftm:
                    return metric ? (Meters(value), "m") : (Meters(value) / MetersPerFoot, "ft");
                case UserUnits.InCm:
                    return metric ? (Meters(value) * 100, "cm") : (Meters(value) / 0.0254, "in");
                case UserUnits.MphKph:
                case UserUnits.Mphkph:
                    // A Speed value is read in km/h; any other value is converted to a number
                    // taken as km/h.
                    var kph = value is Speed speed ? speed.KilometersPerHour : System.Convert.ToDouble(value);
                    // Converts km/h to mph; for example, 100 km/h × 1000 / 1609.344 ≈ 62.14 mph.
                    return metric ? (kph, "km/h") : (kph * 1000 / MetersPerMile, "mph");
                case UserUnits.PsiKpa:
                    var kpa = value is Pressure pressure ? pressure.Kpa : System.Convert.ToDouble(value);
                    // Turns the kPa number into a Pressure by a cast and shows its PSI.
                    return metric ? (kpa, "kPa") : (((Pressure)kpa).PSI, "psi");
                case UserUnits.oFoC:
                case UserUnits.oo:
                    var celsius = value is Temperature temperature ? temperature.Celsius : System.Convert.ToDouble(value);
                    // Converts Celsius to Fahrenheit; for example, 20 × 9 / 5 + 32 = 68.
                    var degrees = metric ? celsius : celsius * 9 / 5 + 32;
                    return (degrees, units == UserUnits.oo ? "°" : metric ? "°C" : "°F");
                case UserUnits.AcresHectares:
                    var acres = System.Convert.ToDouble(value);
                    // This kind takes acres as input, so the imperial value passes through
                    // unchanged; 1 ac gives 4046.856 / 10000 ≈ 0.405 ha.
                    return metric ? (acres * SquareMetersPerAcre / 10000, "ha") : (acres, "ac");
                case UserUnits.SqMiAndAcresOrSqKmAndHectaresOrSqFtAndSqMeters:
                    var squareMeters = value is Area area ? area.SquareMeters : System.Convert.ToDouble(value);
                    // Thresholds are 1,000,000 m² for square kilometers and 10,000 m² for
                    // hectares; for example, 50,000 m² is shown as 5 ha.
                    if (metric)
                        return squareMeters >= 1000000 ? (squareMeters / 1000000, "sq km") : squareMeters >= 10000 ? (squareMeters / 10000, "ha") : (squareMeters, "sq m");
                    // Areas below an acre are shown in square feet, dividing by 0.3048² =
                    // 0.09290304; for example, 5000 m² reaches an acre and is shown as about 1.24
                    // ac.
                    return squareMeters >= SquareMetersPerSquareMile ? (squareMeters / SquareMetersPerSquareMile, "sq mi")
                        : squareMeters >= SquareMetersPerAcre ? (squareMeters / SquareMetersPerAcre, "ac") : (squareMeters / (MetersPerFoot * MetersPerFoot), "sq ft");
                default:
                    return metric ? (Meters(value) / 1000, "km") : (Meters(value) / MetersPerMile, "mi");
            }
        }

        static double Meters(object value) => value is Distance distance ? distance.Meters : System.Convert.ToDouble(value);
    }
}
