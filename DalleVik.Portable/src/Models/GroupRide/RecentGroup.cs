/*
 * Change-tracked holder of the last viewed Group. Assigning a value equal to the current group
 * does nothing; otherwise it sets IsChanged and raises OnChanged.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Models.GroupRide
{
    public class RecentGroup : ModelBase
    {
        private Group _recentViewedGroup;

        public Group RecentViewedGroup
        {
            get { return _recentViewedGroup; }
            set
            {
                if (Equals(_recentViewedGroup, value)) return;
                _recentViewedGroup = value;
                IsChanged = true;
                OnChanged();
            }
        }
    }
}
