/*
 * Groups several explore filters into one observable list that can be passed wherever a single
 * filter is expected, and merges their query arguments in list order.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Community.Filters
{
    public class ExploreFilterSet : ObservableCollection<IExploreFilter>, IExploreFilter
    {
        public ExploreFilterSet()
        {
        }

        /// <summary>
        /// Reading throws, and so does every assignment, because the setter reads the getter first.
        /// The set cannot be toggled like a single filter.
        /// </summary>
        public bool IsEnabled
        {
            get => throw new InvalidOperationException();
            set
            {
                if (IsEnabled == value)
                {
                    return;
                }

                throw new InvalidOperationException();
            }
        }

        public string GetDisplayText()
        {
            throw new InvalidOperationException();
        }

        public QueryStringCollection GetQueryString()
        {
            // Every member contributes its arguments, whatever its IsEnabled value.
            return new QueryStringCollection(this.SelectMany(f => f.GetQueryString()));
        }
    }
}
