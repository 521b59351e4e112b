/*
 * Holds an optional minimum rating. For example, MinRating 4 shows as "4+" and sends minRating=4,
 * while null shows nothing and sends no argument.
 */
using System.Globalization;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Community.Filters
{
    public class RatingFilter : IExploreFilter
    {
        public RatingFilter()
        {
        }

        public RatingFilter(int? minRating)
        {
            MinRating = minRating;
        }

        public bool IsEnabled { get; set; } = true;
        public int? MinRating { get; set; }

        public string GetDisplayText()
        {
            if (MinRating.HasValue)
            {
                return $"{MinRating.Value}+";
            }

            return string.Empty;
        }

        public QueryStringCollection GetQueryString()
        {
            var args = new QueryStringCollection();

            if (MinRating.HasValue)
            {
                args.Add("minRating", MinRating.Value.ToString(CultureInfo.InvariantCulture));
            }

            return args;
        }
    }
}
