/*
 * Builds three group lists for a group ride screen: joined groups, unjoined groups within five
 * statute miles, and recently viewed groups. UpdateGroups fetches joined group summaries, nearby
 * groups and local recent groups, and works out for each joined group whether the selected device
 * shares its location. It then moves groups that were recently viewed out of the nearby list by
 * group id. The results go into the section collections on the main thread through
 * ReplaceAndPreserveEqualItems, with the shared comparer and groupMerger. Loading status is set on
 * the nearby and recent sections before the fetches and reset in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using XApp = DalleVik.Portable;

namespace DalleVik.Portable.PageModels
{
    public class GroupListUpdater : IGroupListUpdater
    {
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private readonly IGroupRideService groupRideService;
        private readonly IGroupSummaryService groupSummaryService;
        /// <summary>
        /// Decides which existing and new view models count as the same group when a section is
        /// replaced, so groupMerger can update the existing item.
        /// </summary>
        private readonly IEqualityComparer<GroupViewModel> groupComparer = new GroupViewModelComparer();
        private bool showDebugInfo = false;

        public GroupListUpdater(IThreadInvocationHelper uiThreadInvocation, IGroupRideService groupRideService, IGroupSummaryService groupSummaryService, INavigationService navigationService)
        {
            this.uiThreadInvocation = uiThreadInvocation;
            this.groupRideService = groupRideService;
            this.groupSummaryService = groupSummaryService;
            JoinedGroups = new JoinedGroupSection(navigationService);
            NearbyGroups = new NearbyGroupSection();
            RecentGroups = new RecentGroupSection();
        }

        public JoinedGroupSection JoinedGroups
        {
            get;
            private set;
        }

        public NearbyGroupSection NearbyGroups
        {
            get;
            private set;
        }

        public RecentGroupSection RecentGroups
        {
            get;
            private set;
        }

        /// <summary>
        /// Does nothing to the lists when selectedDevice is null, but the finally block still marks
        /// loading as completed.
        /// </summary>
        public async Task UpdateGroups(string currentDeviceId, ISelectableGroupRideDeviceItemViewModel selectedDevice, ICommand groupToggledCommand)
        {
            try
            {
                // Only the nearby and recent sections carry a loading status; the joined section
                // is not touched here.
                await UpdateGroupSectionsStatus(GroupSectionStatus.LoadingInProgress);
                var joinedGroupsRaw = await groupSummaryService.GetJoinedGroups();
                // The ?? fallback turns a null service result into an empty sequence.
                var allGroupsRaw = (await groupRideService.GetGroups(XApp.Models.Units.Distance.InStatuteMiles(5), null))?.ToList() ?? Enumerable.Empty<XApp.Models.GroupRide.Group>();
                var localRecentGroupsRaw = await groupRideService.GetLocalRecentGroups(false) ?? Enumerable.Empty<XApp.Models.GroupRide.RecentGroup>();
                if (allGroupsRaw != null)
                {
                    if (selectedDevice == null)
                    {
                        return;
                    }

                    var joinedGroupsLocal = new List<GroupViewModel>();

                    foreach (var groupSummary in joinedGroupsRaw)
                    {
                        var sharing = false;

                        if (selectedDevice != null)
                        {
                            // Looks for the selected device's own entry in this group's device
                            // list by device id.
                            var device = groupSummary.Devices?.FirstOrDefault(d => d.DeviceId == selectedDevice.DeviceId);
                            if (device != null)
                            {
                                if (selectedDevice.DeviceId == currentDeviceId)
                                {
                                    // For this handset, an active group in groupRideService
                                    // overrides the stored flag: only the active group's summary
                                    // counts as sharing, and with no active group the stored flag
                                    // is kept. Writing it back keeps the device list handed to the
                                    // view model consistent with the flag.
                                    sharing = groupRideService.ActiveGroup != null ? groupSummary.Guid == groupRideService.ActiveGroup?.Id : device.IsSharing;
                                    device.IsSharing = sharing;
                                }
                                else
                                {
                                    sharing = device.IsSharing;
                                }
                            }
                            else
                            {
                                // The selected device has no entry in this group, so one is added
                                // to the fetched summary itself. It is sharing only when it is
                                // this handset and this group is the active one.
                                if (groupSummary.Devices == null)
                                {
                                    groupSummary.Devices = new List<XApp.Models.GroupRide.GroupSummaryDevice>();
                                }

                                if (selectedDevice.DeviceId == currentDeviceId)
                                {
                                    sharing = groupRideService.ActiveGroup != null && groupSummary.Guid == groupRideService.ActiveGroup?.Id;
                                }
                                else
                                {
                                    sharing = false;
                                }

                                groupSummary.Devices.Add(new XApp.Models.GroupRide.GroupSummaryDevice
                                {
                                    GroupId = groupSummary.Guid,
                                    DeviceId = selectedDevice.DeviceId,
                                    IsSharing = sharing
                                });
                            }
                        }
                        else
                        {
                            sharing = groupRideService.ActiveGroup != null && groupSummary.Guid == groupRideService.ActiveGroup?.Id;
                        }

                        // The live group supplies rider distance data; it is null when the joined
                        // group was not in the five mile fetch, and both rider values are then
                        // null.
                        var group = allGroupsRaw.FirstOrDefault(a => a.Id == groupSummary.Guid);
                        // ToList gives the view model its own copy of the device list rather than
                        // the summary's list.
                        joinedGroupsLocal.Add(new GroupViewModel(groupSummary.ToGroup(true, group?.FurthestRider, group?.ClosestRider), groupSummary.Devices.ToList(), sharing, groupToggledCommand));
                    }

                    // Joined groups are already in the joined section, so only unjoined ones count
                    // as nearby.
                    var nearbyGroupsLocal = allGroupsRaw?.Where(a => !a.Joined).Select(a => new GroupViewModel(a, null, false, null)).ToList();

                    var recentGroupsLocal = localRecentGroupsRaw.Select(c => new GroupViewModel(c.RecentViewedGroup, null, false, null)).ToList();
                    var recentGroups = new List<GroupViewModel>();

                    if (nearbyGroupsLocal != null && nearbyGroupsLocal.Any() && recentGroupsLocal != null && recentGroupsLocal.Any())
                    {
                        // Recent groups that are also nearby use the nearby view model, which
                        // holds fresh data. For example, with nearby A and B and recent B and C,
                        // recent becomes B from nearby plus C. Nearby then becomes just A.
                        recentGroups.AddRange(nearbyGroupsLocal.Where(a => recentGroupsLocal.Any(b => a.Group.Id == b.Group.Id)).ToList());
                    }

                    if (recentGroups != null && recentGroupsLocal != null && recentGroupsLocal.Any())
                    {
                        // Adds the remaining recent groups whose ids were not already taken from
                        // the nearby list, so each id appears once.
                        recentGroups.AddRange(recentGroupsLocal.Where(a => !recentGroups.Any(b => a.Group.Id == b.Group.Id)));
                        if (recentGroups?.Any() == true && nearbyGroupsLocal != null)
                        {
                            nearbyGroupsLocal = nearbyGroupsLocal.Where(a => !recentGroups.Any(b => a.Group.Id == b.Group.Id)).ToList();
                        }
                    }

                    await uiThreadInvocation.InvokeOnMainThreadAsync(() =>
                    {
                        JoinedGroups.ReplaceAndPreserveEqualItems(joinedGroupsLocal, groupComparer, groupMerger, groupPreserver);
                        // An empty fetch leaves the previous nearby list in place instead of
                        // clearing it.
                        if (allGroupsRaw.Count()!= 0)
                        {
                            NearbyGroups.ReplaceAndPreserveEqualItems(nearbyGroupsLocal, groupComparer, groupMerger, groupPreserver);
                        }
                        // The recent section is replaced without groupPreserver.
                        RecentGroups.ReplaceAndPreserveEqualItems(recentGroups, groupComparer, groupMerger);
                    });
                    return;
                }

                await uiThreadInvocation.InvokeOnMainThreadAsync(() =>
                {
                    JoinedGroups.Clear();
                    NearbyGroups.Clear();
                    RecentGroups.Clear();
                });
            }
            finally
            {
                // Runs after the early return and after exceptions too, so the status never stays
                // on loading.
                await UpdateGroupSectionsStatus(GroupSectionStatus.LoadingCompleted);
            }
        }

        private async Task UpdateGroupSectionsStatus(GroupSectionStatus groupSectionStatus)
            => await uiThreadInvocation.InvokeOnMainThreadAsync(() =>
            {
                NearbyGroups.GroupSectionStatus = groupSectionStatus;
                RecentGroups.GroupSectionStatus = groupSectionStatus;
            });

        /// <summary>
        /// Copies the new item's group, devices and sharing flag into the existing view model that
        /// the comparer matched.
        /// </summary>
        private static Action<GroupViewModel, GroupViewModel> groupMerger = (existingGroup, newGroup) =>
        {
            existingGroup.UpdateGroupData(newGroup.Group, newGroup.Devices);
            existingGroup.IsSharingLocation = newGroup.IsSharingLocation;
        };

        /// <summary>
        /// True only for items whose Group is marked Joined; a null Group gives false.
        /// </summary>
        private static Func<GroupViewModel, bool> groupPreserver = (group) => group.Group?.Joined ?? false;
    }
}
