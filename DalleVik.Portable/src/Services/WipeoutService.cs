/*
 * Erases user-generated data by calling Wipe on a fixed set of repositories and in-memory caches.
 * The constructor gathers every injected store into one array, and RemoveUserGeneratedContent
 * walks that array on the main thread. A store that is not placed in the array is never wiped,
 * even if it is injected.
 */
namespace DalleVik.Portable.Services
{
    using System.Linq;
    using System.Threading.Tasks;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
    using DalleVik.Portable.Models.GroupRide;
    using DalleVik.Portable.Models.Notifications.Abstractions;
    using DalleVik.Portable.Storage;
    using DalleVik.Portable.Storage.V2;
    using RoleService.Contracts;
    using Splat;
    using IPlannedRideRepository = DalleVik.Portable.Storage.V2.IPlannedRideRepository;

    public class WipeoutService : IWipeoutService, IEnableLogger
    {
        /// <summary>
        /// Built once in the constructor and wiped in this order: the 17 repositories first, then
        /// the 33 in-memory caches.
        /// </summary>
        private readonly IWipeable[] wipeables;
        private readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// Adding a new store means adding both a parameter and an entry in the array below; the
        /// parameter alone has no effect on wiping.
        /// </summary>
        public WipeoutService(
            IPlannedRideRepository plannedRideRepository,
            IRideRecordingRepository rideRecordingRepository,
            TroubleCodeRepository troubleCodeRepository,
            IRepository<Waypoint> waypointRepository,
            NotificationRepository notificationRepository,
            IRepository<Geofence> geofenceRepository,
            IRepository<Vehicle> vehicleRepository,
            IRepository<MaintenanceReminder> maintenanceReminderRepository,
            MaintenanceRecordRepository maintenanceRecordRepository,
            ShareRepository shareRepository,
            ICollectionRepository collectionRepository,
            IEventRepository eventRepository,
            IGroupSummaryRepository groupSummaryRepository,
            IGroupRideDeviceRepository groupRideDeviceRepository,
            IGroupRideDeviceProfileRepository groupRideDeviceProfileRepository,
            IRepository<Equipment> equipmentRepository,
            IRepository<RecentGroup> recentGroupRepository,
            IThreadInvocationHelper threadHelper,
            IInMemoryDataCache<IShareableModel> shareableCache,
            IInMemoryDataCache<CollectionContents> favoritesCache,
            IInMemoryDataCache<Collection> collectionCache,
            IInMemoryDataCache<RideRecording> rideRecordingCache,
            IInMemoryDataCache<Waypoint> waypointCache,
            IInMemoryDataCache<PlannedRide> plannedRideCache,
            IInMemoryDataCache<Models.V2.PlannedRide> plannedRide2Cache,
            IInMemoryDataCache<Event> eventCache,
            IInMemoryDataCache<Geofence> geofenceCache,
            IInMemoryDataCache<BluetoothEventInfo> bluetoothEventInfoCache,
            IInMemoryDataCache<Configuration> configurationCache,
            IInMemoryDataCache<MaintenanceReminder> maintenanceReminderCache,
            IInMemoryDataCache<MaintenanceServiceRecord> maintenenceServiceRecordCache,
            IInMemoryDataCache<NotificationBase> notificationCache,
            IInMemoryDataCache<Models.Share> shareCache,
            IInMemoryDataCache<User> userCache,
            IInMemoryDataCache<GroupRideStatus> groupRideStatusCache,
            IInMemoryDataCache<Vehicle> vehicleCache,
            IInMemoryDataCache<GroupRideDevice> groupRideDeviceCache,
            IInMemoryDataCache<GroupRideDeviceProfile> groupRideDeviceProfileCache,
            IInMemoryDataCache<GroupSummary> groupSummaryCache,
            IInMemoryDataCache<Equipment> equipmentCache,
            IInMemoryDataCache<RecentSearch> recentSearchCache,
            IInMemoryDataCache<VehiclePolicyContract> vehiclePolicyCache,
            IInMemoryDataCache<GroupMessageRoom> groupMessageRoomCache,
            IInMemoryDataCache<GroupMessage> groupMessageCache,
            IInMemoryDataCache<RecentGroup> recentGroupCache,
            IInMemoryDataCache<MaintenanceSchedule> mainentanceScheduleCache,
            IInMemoryDataCache<CheckInContact> checkinContactCache,
            IInMemoryDataCache<FCSModelPlatform> fcsModelPlatformCache,
            IInMemoryDataCache<VehiclePrivacySettings> vehilePrivacyCache,
            IInMemoryDataCache<ConnectedDeviceResponse> connectedDeviceResponseCache,
            IInMemoryDataCache<VehicleIgnitionSecurityStatus> vehicleIgSecurityStatusCache)
        {
            this.threadHelper = threadHelper;
            this.wipeables = new IWipeable[]
            {
                plannedRideRepository,
                rideRecordingRepository,
                troubleCodeRepository,
                waypointRepository,
                notificationRepository,
                geofenceRepository,
                vehicleRepository,
                maintenanceReminderRepository,
                maintenanceRecordRepository,
                shareRepository,
                collectionRepository,
                eventRepository,
                groupSummaryRepository,
                groupRideDeviceRepository,
                groupRideDeviceProfileRepository,
                equipmentRepository,
                recentGroupRepository,

                // in memory data caches
                shareableCache,
                favoritesCache,
                collectionCache,
                rideRecordingCache,
                waypointCache,
                plannedRideCache,
                plannedRide2Cache,
                eventCache,
                geofenceCache,
                bluetoothEventInfoCache,
                configurationCache,
                maintenanceReminderCache,
                maintenenceServiceRecordCache,
                notificationCache,
                shareCache,
                userCache,
                groupRideStatusCache,
                vehicleCache,
                groupRideDeviceCache,
                groupRideDeviceProfileCache,
                groupSummaryCache,
                equipmentCache,
                recentSearchCache,
                vehiclePolicyCache,
                groupMessageRoomCache,
                groupMessageCache,
                recentGroupCache,
                mainentanceScheduleCache,
                checkinContactCache,
                fcsModelPlatformCache,
                vehilePrivacyCache,
                connectedDeviceResponseCache,
                vehicleIgSecurityStatusCache
            };
        }

        /// <summary>
        /// Logs the store count first, which is 50 for the array built in the constructor, then
        /// wipes every store in sequence.
        /// </summary>
        public async Task RemoveUserGeneratedContent()
        {
            this.Log().Warn($"WARNING: WipeoutService is removing user generated content for '{this.wipeables?.Count()}' repositories and caches.");

            // An empty array returns right after the warning, without scheduling any work on the
            // main thread.
            if (this.wipeables?.Any() == false)
            {
                return;
            }

            // most cache services and repositories use some sort of thread-unsafe like
            // ToList, this crashes when being enumerated by a background thread, so forcing
            // to always remove on ui thread to prevent from occassional crash
            await this.threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                // Each Wipe is awaited before the next starts, so stores are never wiped
                // concurrently.
                foreach (var wipeable in this.wipeables)
                {
                    // A failing store is logged with its type name and the loop goes on, so one
                    // error does not leave the remaining stores unwiped.
                    try
                    {
                        await wipeable.Wipe();
                    }
                    catch (System.Exception e)
                    {
                        this.Log().Error(e, $"Failed to wipeout data from IWipeable='{wipeable?.GetType().Name}'.");
                    }
                }
            });
        }
    }
}
