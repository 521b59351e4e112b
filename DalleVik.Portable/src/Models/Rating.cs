/*
 * Holds rating statistics with five numbered counts and builds a count label. The attribute lets
 * the PropertyChanged weaver add change notification to the auto-properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PropertyChanged;

namespace DalleVik.Portable.Models
{
    [AddINotifyPropertyChangedInterface]
    public class Rating
    {
        public int Total { get; set; }

        public double Average { get; set; }

        public int Count1 { get; set; }

        public int Count2 { get; set; }

        public int Count3 { get; set; }

        public int Count4 { get; set; }

        public int Count5 { get; set; }

        public int MyRating { get; set; }

        public string RatingText
        {
            get
            {
                // Totals of 0 and 1 take the singular resource and all others take the plural. For
                // Total 3, the text is "3", a space, then the lowercased plural resource.
                if (Total <= 1)
                {
                    return string.Format("{0} {1}", Total, StringResources.ExploreFilterDisplayRating.ToLower() );
                }
                return string.Format("{0} {1}", Total, StringResources.ExploreFilterDisplayRatings.ToLower());
            }
        }

    }
}
