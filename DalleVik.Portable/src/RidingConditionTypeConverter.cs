/*
 * Maps a riding-condition score to a color, label, enum value or icon file name, chosen by the
 * binding's target type. A RidingConditionReport supplies its Condition, a boxed int is used
 * directly, and anything else counts as no score. All four outputs use the same two
 * strictly-greater thresholds, so every target agrees on which band a score falls in.
 */
namespace DalleVik.Portable
{
    #region using

    using System;
    using System.Globalization;
    using DalleVik.Portable.Models;
    using Xamarin.Forms;

    #endregion

    /// <summary>
    /// Riding condition type converter.
    /// </summary>
    public class RidingConditionTypeConverter : IValueConverter
    {
        /// <summary>
        /// Bands: above 66 is good, 34 to 66 is okay, and 33 and below is poor; so 67 is good, 66
        /// is okay, 34 is okay and 33 is poor.
        /// </summary>
        private const int ThresholdGood = 66;
        private const int ThresholdOkay = 33;

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RidingConditionReport conditions = value as RidingConditionReport;
            // Stays null for null input or any other value type, such as a long or a string, which
            // then selects the unknown or not-available result.
            int? condition = null;
            if (conditions != null)
            {
                condition = conditions.Condition;
            }
            else if (value is int)
            {
                condition = (int)value;
            }

            // Convert to color
            if (targetType == typeof(Color))
            {
                if (!condition.HasValue)
                {
                    return ColorPalette.RidingConditionUnknown;
                }

                if (condition.Value > ThresholdGood)
                {
                    return ColorPalette.RidingConditionGood;
                }

                return condition.Value > ThresholdOkay ? ColorPalette.RidingConditionOkay : ColorPalette.RidingConditionPoor;
            }

            // Convert to text
            if (targetType == typeof(string))
            {
                if (!condition.HasValue)
                {
                    return "N/A";
                }

                if (condition.Value > ThresholdGood)
                {
                    // Text is the enum member name upper-cased, for example GOOD, while a missing
                    // score gives N/A.
                    return RidingCondition.Good.ToString().ToUpper();
                }

                return condition.Value > ThresholdOkay ? RidingCondition.Okay.ToString().ToUpper() : RidingCondition.Poor.ToString().ToUpper();
            }

            // Convert to enum
            if (targetType == typeof(Enum))
            {
                // Reached only when targetType is exactly System.Enum; a binding that targets
                // RidingCondition itself falls through to null.
                if (!condition.HasValue)
                {
                    return RidingCondition.NotAvailable;
                }

                if (condition.Value > ThresholdGood)
                {
                    return RidingCondition.Good;
                }

                return condition.Value > ThresholdOkay ? RidingCondition.Okay : RidingCondition.Poor;
            }

            // Convert to Icon
            if (targetType == typeof(ImageSource))
            {
                if (!condition.HasValue)
                {
                    // For ImageSource targets the result is a file name string, not an ImageSource
                    // instance.
                    return "IconEmptyCondition.png";
                }

                if (condition.Value > ThresholdGood)
                {
                    return "IconGoodCondition.png";
                }

                return condition.Value > ThresholdOkay ? "IconOkayCondition.png" : "IconPoorCondition.png";
            }

            // Any target type other than the four above yields null.
            return null;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Unreachable</returns>
        /// <exception cref="System.NotImplementedException">Does not exist, can never happen</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
