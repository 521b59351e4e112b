/*
 * Limits explore results to a date window, either an explicit From/To range or a preset (this week
 * or this month). It produces a short label and the eventStartDate/eventEndDate query arguments.
 * AppliedFilter picks the branch in both methods, and From and To are read only for FromTo.
 */
using System;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Community.Filters
{
    public class DateFilter : IExploreFilter
    {
        public DateFilter()
        {
        }

        public DateFilter(DateTime? from, DateTime? to, DateType appliedFilter)
        {
            From = from;
            To = to;
            AppliedFilter = appliedFilter;

            // None disables the filter, and any other choice enables it.
            if (appliedFilter == DateType.None)
            {
                IsEnabled = false;
            }
            else
            {
                IsEnabled = true;
            }
        }

        public bool IsEnabled { get; set; } = true;
        public DateType AppliedFilter { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }

        /// <summary>
        /// None, or a FromTo range with neither end set, falls through to an empty string.
        /// </summary>
        public string GetDisplayText()
        {
            if (AppliedFilter == DateType.FromTo)
            {
                if (From.HasValue && To.HasValue)
                {
                    if (From.Value.Month == To.Value.Month)
                    {
                        // Month only needed once
                        return $"{From.Value:MMM d}-{To.Value.Day}";  // Dec 2-4
                    }
                    else
                    {
                        return $"{From.Value:M/d}-{To.Value:M/d}"; // 12/2-1/4
                    }
                }
                else if (From.HasValue)
                {
                    // Open-ended ranges use a localized "after" or "before" word followed by a
                    // short month-day date.
                    return $"{StringResources.ExploreFilterDateAfter} {From.Value:MMM d}";
                }
                else if (To.HasValue)
                {
                    return $"{StringResources.ExploreFilterDateBefore} {To.Value:MMM d}";
                }
            }
            else
            {
                if (AppliedFilter == DateType.ThisWeek)
                {
                    return StringResources.ExploreFilterDateThisWeek;
                }
                else if (AppliedFilter == DateType.ThisMonth)
                {
                    return StringResources.ExploreFilterDateThisMonth;
                }
            }

            return string.Empty;
        }

        public QueryStringCollection GetQueryString()
        {
            var args = new QueryStringCollection();
            // An open end falls back to DateTime.MinValue or DateTime.MaxValue, so a FromTo range
            // with no start reaches back to the earliest representable date.
            DateTime fromValue = DateTime.MinValue, oneYearFromNow = DateTime.MaxValue;

            if (AppliedFilter == DateType.FromTo)
            {
                if (From.HasValue) fromValue = From.Value;

                if (To.HasValue) oneYearFromNow = To.Value;
            }
            else
            {
                if (AppliedFilter == DateType.ThisMonth)
                {
                    fromValue = DateTime.Now;
                    // ThisMonth runs from now to midnight on the first of next month. In December,
                    // AddMonths rolls over to January of the following year.
                    oneYearFromNow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1);
                }
                else if (AppliedFilter == DateType.ThisWeek)
                {
                    int daysOfWeek = 7;
                    // DayOfWeek numbers Sunday as 0. On a Wednesday (3) this is 4, so the end is
                    // the coming Sunday at midnight; on a Sunday it is 7, a full week ahead.
                    int daysUntilNextSunday = daysOfWeek - (int)DateTime.Now.DayOfWeek;

                    fromValue = DateTime.Now;
                    oneYearFromNow = DateTime.Now.AddDays(daysUntilNextSunday).Date;
                }
                else
                {
                    // This has a side effect: the filter is disabled, yet the MinValue/MaxValue
                    // pair below is still emitted.
                    IsEnabled = false;
                }
            }

            // always set these so we can never return every event
            args.Add("eventStartDate", fromValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Invariant culture fixes a month/day/year time layout, whatever the device culture.
            args.Add("eventEndDate", oneYearFromNow.ToString(System.Globalization.CultureInfo.InvariantCulture));

            return args;
        }
    }
}
