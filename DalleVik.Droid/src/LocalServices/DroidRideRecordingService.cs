/*
 * Android ride recording service that forwards every dependency unchanged to
 * RideRecordingServiceBase and overrides only the question of whether to prompt the rider to keep
 * the phone unplugged, always answering no.
 */
using System;
using Acr.UserDialogs;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Services.Permissions;
using DalleVik.Portable.Storage;


namespace DalleVik.Droid.LocalServices
{
    public class DroidRideRecordingService : RideRecordingServiceBase
    {
        /// <summary>
        /// Parameters go to the base constructor in the same order; the group ride state service is
        /// passed as a factory, not as an instance.
        /// </summary>
        public DroidRideRecordingService(
            IConfigurationService configService,
            IRideRecordingRepository rideRepository,
            IUnfinishedTrackedRideNotification unfinishedTrackedRideNotification,
            ISingletonRepository<DalleVik.Portable.Models.User> userRepository,
            ILocationService locationService,
            IThreadInvocationHelper uiThreadInvocation,
            IBackgroundService backgroundService,
            ISubRideRecordingService gpsRecorderService,
            IRideTypeService rideTypeService,
            IEventHub eventHub,
            IPermissionService permissionService,
            Func<IGroupRideStateService> groupRideStateService,
            IUserDialogs userDialogService,
            IGpsFilterProcessor gpsFilterProcessor,
            IRideRecordingProcessor rideRecordingProcessor,
             DeviceInformationServiceBase deviceInformationService)
            : base(
                  configService,
                  rideRepository,
                  unfinishedTrackedRideNotification,
                  userRepository,
                  locationService,
                  uiThreadInvocation,
                  backgroundService,
                  gpsRecorderService,
                  rideTypeService,
                  eventHub,
                  permissionService,
                  groupRideStateService,
                  userDialogService,
                  gpsFilterProcessor,
                  rideRecordingProcessor,
                  deviceInformationService)
        {
        }

        /// <summary>
        /// Returns false on every call, so this check never asks the rider to keep the phone
        /// unplugged on Android; Delay(0) is already complete and adds no wait.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> ShouldPromptToKeepPhoneUnpluggedDuringRideTracking()
        {
            await System.Threading.Tasks.Task.Delay(0);  // for suppress warning.
            return false;
        }
    }
}
