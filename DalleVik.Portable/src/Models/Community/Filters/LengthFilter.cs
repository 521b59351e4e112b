/*
 * Limits explore results by route length. It gives a unit-aware label and minLength/maxLength
 * arguments, and a new instance starts with a range of 25 to 500.
 */
using System.Globalization;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Community.Filters
{
    public class LengthFilter : IExploreFilter
    {
        public LengthFilter()
        {
        }

        /// <summary>
        /// The argument order is max, then min. Passing null for either removes that bound from
        /// both the label and the query.
        /// </summary>
        public LengthFilter(double? max, double? min)
        {
            Max = max;
            Min = min;
        }

        public bool IsEnabled { get; set; } = true;
        public double? Max { get; set; } = 500;
        public double? Min { get; set; } = 25;

        /// <summary>
        /// With both bounds the units are shown once, after the maximum. Min-only uses the "0+"
        /// format to show an open upper end, and max-only prefixes a localized word.
        /// </summary>
        public string GetDisplayText()
        {
            if (Max.HasValue && Min.HasValue)
            {
                return UserUnitsConverter.Number(Min.Value, UserUnits.MiKm, "F0") + " - " + UserUnitsConverter.NumberAndUnits(Max.Value, UserUnits.MiKm, "F0");
            }
            else if (Min.HasValue)
            {
                // The ?? turns a null from the converter into an empty label.
                return UserUnitsConverter.NumberAndUnits(Min.Value, UserUnits.MiKm, "0+") ?? "";
            }
            else if (Max.HasValue)
            {
                return StringResources.ExploreFilterLengthMax + " " + UserUnitsConverter.NumberAndUnits(Max.Value, UserUnits.MiKm, "F0");
            }

            return string.Empty;
        }

        public QueryStringCollection GetQueryString()
        {
            var args = new QueryStringCollection();

            if (Max.HasValue)
            {
                // The label converts to user units, but the query sends the stored number
                // unchanged; invariant culture turns 25.5 into "25.5", never "25,5".
                args.Add("maxLength", Max.Value.ToString(CultureInfo.InvariantCulture));
            }

            if (Min.HasValue)
            {
                args.Add("minLength", Min.Value.ToString(CultureInfo.InvariantCulture));
            }

            return args;
        }
    }
}
