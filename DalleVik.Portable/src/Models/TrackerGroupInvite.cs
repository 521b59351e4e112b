/*
 * Change-tracked pair of optional identifiers for an invite and its tracker group; each setter
 * skips an equal value, else stores it, sets IsChanged and calls OnPropertyChanged.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class TrackerGroupInvite : ModelBase
    {
        private Guid? _trackerGroupInviteId;
        public Guid? TrackerGroupInviteId
        {
            get { return _trackerGroupInviteId; }
            set
            {
                // Static Equals treats two nulls as equal, so clearing an id that is already null
                // does nothing.
                if (Equals(TrackerGroupInviteId, value)) return;
                _trackerGroupInviteId = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }

        private Guid? _trackerGroupId;
        public Guid? TrackerGroupId
        {
            get { return _trackerGroupId; }
            set
            {                
                if (Equals(TrackerGroupId, value)) return;
                _trackerGroupId = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }
    }
}
