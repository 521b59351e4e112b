/*
 * Carries an activity list item and an optional sequence of child models to a drawer view model;
 * both are fixed once constructed.
 */
using DalleVik.Portable.PageModels;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class ActivityItemDrawerViewModelArguments
    {
        /// <summary>
        /// Children stays null when omitted rather than becoming an empty sequence, so readers must
        /// check before enumerating.
        /// </summary>
        public ActivityItemDrawerViewModelArguments(ActivityListItem item, IEnumerable<ModelBase> children = null)
        {
            Item = item;
            Children = children;
        }

        public ActivityListItem Item { get; private set; }

        public IEnumerable<ModelBase> Children { get; private set; }
    }
}
