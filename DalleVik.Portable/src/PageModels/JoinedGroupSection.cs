/*
 * Section for groups the user has joined, which watches its items to keep its summary of whether
 * any group is sharing location current. Collection changes hook or unhook each group's
 * PropertyChanged event. A group's IsSharingLocation change re-raises the section's
 * IsSharingLocation and Subtext, and CanToggleSharingLocation is pushed down to the groups present
 * when it changes.
 */
using System.ComponentModel;
using System.Linq;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class JoinedGroupSection : GroupSection
    {
        private readonly INavigationService navigationService;
        private bool _canToggleSharingLocation = true;

        public JoinedGroupSection(INavigationService navigationService)
            : base()
        {
            this.navigationService = navigationService;
        }

        public JoinedGroupSection(System.Collections.Generic.IEnumerable<GroupViewModel> groups, INavigationService navigationService)
            : base(groups)
        {
            this.navigationService = navigationService;
        }

        public override string Name { get { return StringResources.GroupRidePageModelJoinedGroups; } }

        /// <summary>
        /// True when at least one group is sharing; false for an empty section.
        /// </summary>
        public bool IsSharingLocation => this.Any(g => g.IsSharingLocation);

        public string Subtext
        {
            get
            {
                // For example, one sharing group out of three gives the sharing text.
                if (!IsSharingLocation)
                {
                    return StringResources.GroupRidePageModelNotSharingLocation;
                }

                return StringResources.GroupRidePageModelSharingLocation;
            }
        }

        public bool CanToggleSharingLocation
        {
            get { return _canToggleSharingLocation; }
            set
            {
                if (_canToggleSharingLocation != value)
                {
                    _canToggleSharingLocation = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanToggleSharingLocation)));
                    // Also update all child groups
                    foreach (GroupViewModel group in Items)
                    {
                        group.CanToggleSharingLocation = value;
                    }
                }
            }
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The base call comes first, so CollectionChanged goes out before the derived
            // notifications.
            base.OnCollectionChanged(e);
            // Removed items are unhooked, so they no longer drive this section's notifications.
            var oldItems = e.OldItems?.OfType<GroupViewModel>().ToList();
            if (oldItems != null)
            {
                foreach (GroupViewModel item in oldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }

            var newItems = e.NewItems?.OfType<GroupViewModel>().ToList();
            if (newItems != null)
            {
                foreach (GroupViewModel item in newItems)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            // Adding or removing a group can change the Any result, so both derived values are
            // announced again.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Subtext)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSharingLocation)));
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other group property changes are ignored, because only IsSharingLocation feeds the
            // section's values.
            if (e.PropertyName == nameof(GroupViewModel.IsSharingLocation))
            {
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Subtext)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSharingLocation)));
            }
        }
    }
}
