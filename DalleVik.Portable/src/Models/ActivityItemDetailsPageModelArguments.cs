/*
 * Bundles an activity list item with an optional parent details page model, so both can be passed
 * to a details page as one object.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Models
{
    public class ActivityItemDetailsPageModelArguments
    {
        public ActivityItemDetailsPageModelArguments() { }

        /// <summary>
        /// The parent defaults to null and can be left out, and the parameterless constructor
        /// leaves both properties null.
        /// </summary>
        public ActivityItemDetailsPageModelArguments( ActivityListItem item, ActivityItemDetailsPageModel parentPageModel = null)
        {
            Item = item;
            ParentPageModel = parentPageModel;
        }

        public ActivityListItem Item { get; private set; }

        public ActivityItemDetailsPageModel ParentPageModel { get; private set; }
    }
}
