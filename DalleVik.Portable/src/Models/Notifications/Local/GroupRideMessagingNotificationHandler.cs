/*
 * Opens the group messaging screen for a local notification whose DataIdType is
 * GroupRideMessaging. It does so only when the group named in the data belongs to the rider's
 * active sharing group. The handler checks the current page, then the data, then the group, and
 * returns quietly at each failed step.
 */
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.Local
{
    public class GroupRideMessagingNotificationHandler : BaseLocalNotificationHandler
    {
        private readonly IGroupRideService groupRideService;
        private readonly INavigationService navigationService;
        private readonly IGroupRideServiceClient groupRideServiceClient;

        public GroupRideMessagingNotificationHandler(
            IGroupRideService groupRideService,
            INavigationService navigationService,
            IGroupRideServiceClient groupRideServiceClient)
            : base("GroupRideMessaging")
        {
            this.groupRideService = groupRideService;
            this.navigationService = navigationService;
            this.groupRideServiceClient = groupRideServiceClient;
        }

        public async override Task HandleAsync(IDictionary<string, string> data)
        {
            // Skipped when the messaging page is already current, so a second copy is not opened
            // on top of it.
            if (navigationService.IsCurrentPageModel(typeof(GroupMessagingPageModel)))
            {
                return;
            }

            // CanHandle is checked again here because HandleAsync is public and can be reached
            // without the factory. DataId must also be present and parse as a Guid.
            if (!CanHandle(data) || !data.TryGetValue("DataId", out string notificationGroupId) || !Guid.TryParse(notificationGroupId, out Guid groupId))
            {
                return;
            }

            var activeGroup = await groupRideService.GetActiveSharingGroup();
            if (activeGroup != null && activeGroup.Contains(groupId))
            {
                App.Localytics.TagEvent(AnalyticsEventTags.GroupMessaging.Viewed, new Dictionary<string, string> { { "Origin", "Notification" } });

                // The group details are fetched from the service client, passed to the modal under
                // ActiveGroup and flagged as modally presented.
                var group = await groupRideServiceClient.GetGroupInformation(groupId);
                var navParams = new NavigationParameters { { "ActiveGroup", group }, { "IsPresentedModally", true } };
                await navigationService.NavigateToModal<GroupMessagingPageModel>(navParams);
            }
        }
    }
}
