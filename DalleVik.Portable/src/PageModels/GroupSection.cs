/*
 * Base for titled lists of group view models. Each concrete section supplies a fixed Name, and the
 * section raises PropertyChanged for GroupSectionStatus only when a different status is assigned.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DalleVik.Portable.PageModels
{
    public abstract class GroupSection : System.Collections.ObjectModel.ObservableCollection<GroupViewModel>
    {
        public abstract string Name { get; }
        private GroupSectionStatus _groupSectionStatus;

        public GroupSection()
            : base() { }

        public GroupSection(IEnumerable<GroupViewModel> groups)
            : base(groups) { }

        public GroupSectionStatus GroupSectionStatus
        {
            get { return _groupSectionStatus; }
            set
            {
                if (_groupSectionStatus != value)
                {
                    _groupSectionStatus = value;
                    // This goes through the collection's own PropertyChanged event, so bindings on
                    // the section see status changes on the same event as Count and indexer
                    // changes.
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(GroupSectionStatus)));
                }
            }
        }
    }
}
