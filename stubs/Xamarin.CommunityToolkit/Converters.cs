// Stand-in for the Xamarin.CommunityToolkit converters that the app uses (Xamarin.CommunityToolkit.Converters).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        /// <summary>
        /// A non-bool value counts as false and gives true here; the toolkit's converter throws
        /// ArgumentException for it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class IsNullOrEmptyConverter : IValueConverter
    {
        internal static bool IsNullOrEmpty(object value) =>
            value == null || value is string s && s.Length == 0 || value is IEnumerable e && !(value is string) && !e.GetEnumerator().MoveNext();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => IsNullOrEmpty(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class IsNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !IsNullOrEmptyConverter.IsNullOrEmpty(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    // True when the value is one of TrueValues, or, with no TrueValues, when it equals the converter parameter.
    public class EnumToBoolConverter : IValueConverter
    {
        public IList<object> TrueValues { get; } = new List<object>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum e))
                throw new ArgumentException("The value must be an enum.", nameof(value));
            return TrueValues.Count == 0 ? Equals(e, parameter) : TrueValues.Any(t => Equals(t, e));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    // Combines boolean values: All = every value true, Any = at least one true.
    public class VariableMultiValueConverter : IMultiValueConverter
    {
        public MultiBindingCondition ConditionType { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return false;
            var bools = values.Select(v => v is bool b && b);
            // Any condition other than All is treated as Any here, while the toolkit gives None,
            // Exact, GreaterThan and LessThan their own meanings.
            return ConditionType == MultiBindingCondition.All ? bools.All(b => b) : bools.Any(b => b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
