/*
 * Builds the list of group-ride devices shown to the rider, each paired with a profile, and writes
 * profile edits back through the repository and the synchronizer. GetDevicesWithProfileAsync loads
 * devices and profiles concurrently, optionally synchronizing each collection first, then
 * CreateDeviceWithProfileList removes duplicate devices, resolves or builds a profile for each,
 * and adds the device running the app when it was not reported. Profiles that have no stored match
 * get a handle from BuildHandle, which falls back through vehicle name, device name, customer
 * first name and email. The running device's id is read from configuration once and cached in
 * DeviceId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.GroupRide
{
    public class GroupRideDeviceService : IGroupRideDeviceService
    {
        private readonly Synchronizer2.ISynchronizer synchronizer;
        private readonly IFeatureService featureService;
        private readonly Storage.IGroupSummaryRepository groupSummaryRepository;
        private readonly Storage.IGroupRideDeviceRepository groupRideDeviceRepository;
        private readonly Storage.IGroupRideDeviceProfileRepository groupRideDeviceProfileRepository;
        private readonly DeviceInformationServiceBase deviceInformationService;
        private readonly IConfigurationService configService;
        private readonly IRiderProfileServiceClient riderProfileServiceClient;
        private readonly IGarageService garageService;
        private readonly Customer.ICustomerProfileServiceClient profileClient;
        private readonly IAuthStateService authService;
        /// <summary>
        /// Id of the device running the app, taken from the configuration's DeviceGuid on the first
        /// list build. GetFirstOrDefaultDeviceProfile compares against it, so
        /// CreateDeviceWithProfileList sets it before resolving any profile.
        /// </summary>
        private string DeviceId { get; set; }

        /// <summary>
        /// Raised after a profile is upserted and synchronized, including when
        /// CopyLatestDeviceProfilebyDeviceType saves a copied handle during a list build.
        /// </summary>
        public event EventHandler<Models.GroupRide.GroupRideDeviceProfile> OnGroupRideDeviceProfileUpdated;

        public GroupRideDeviceService(Synchronizer2.ISynchronizer synchronizer, IFeatureService featureService, Storage.IGroupSummaryRepository groupSummaryRepository, Storage.IGroupRideDeviceRepository groupRideDeviceRepository, Storage.IGroupRideDeviceProfileRepository groupRideDeviceProfileRepository, DeviceInformationServiceBase deviceInformationService, IConfigurationService configService, IRiderProfileServiceClient riderProfileServiceClient, IGarageService garageService, Customer.ICustomerProfileServiceClient profileClient, IAuthStateService authService)
        {
            this.synchronizer = synchronizer;
            this.featureService = featureService;
            this.groupSummaryRepository = groupSummaryRepository;
            this.groupRideDeviceRepository = groupRideDeviceRepository;
            this.groupRideDeviceProfileRepository = groupRideDeviceProfileRepository;
            this.deviceInformationService = deviceInformationService;
            this.configService = configService;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.garageService = garageService;
            this.profileClient = profileClient;
            this.authService = authService;
        }

        /// <summary>
        /// Both loads start before either is awaited, so the two synchronizations and repository
        /// reads overlap; with doFullSync false only the local repositories are read.
        /// </summary>
        public async Task<IEnumerable<Models.GroupRide.GroupRideDeviceWithProfile>> GetDevicesWithProfileAsync(bool doFullSync = true)
        {
            var devicesTask = InternalGetDevicesAsync(doFullSync);
            var deviceProfilesTask = InternalGetDeviceProfilesAsync(doFullSync);

            await Task.WhenAll(new List<Task> { devicesTask, deviceProfilesTask });

            // WhenAll has already completed both tasks here, so Result returns without blocking.
            IEnumerable<Models.GroupRide.GroupRideDevice> devices = devicesTask.Result;
            IEnumerable<Models.GroupRide.GroupRideDeviceProfile> deviceProfiles = deviceProfilesTask.Result;

            return await CreateDeviceWithProfileList(devices, deviceProfiles);
        }

        /// <summary>
        /// Always runs a full sync and rebuilds the whole list, then returns the first entry with a
        /// matching id, or null when none matches.
        /// </summary>
        public async Task<Models.GroupRide.GroupRideDeviceWithProfile> GetDeviceWithProfileAsync(string deviceId)
        {
            var devices = await GetDevicesWithProfileAsync();
            return devices.FirstOrDefault(x => x.Device.DeviceId == deviceId);
        }

        /// <summary>
        /// The local upsert runs before the sync, and listeners are notified only after both
        /// succeed; if either throws, no event is raised.
        /// </summary>
        public async Task UpdateDeviceProfileAsync(Models.GroupRide.GroupRideDeviceProfile deviceProfile)
        {
            await groupRideDeviceProfileRepository.Upsert(deviceProfile);
            await synchronizer.Synchronize(deviceProfile, Synchronizer2.SyncType.CVC);

            this.OnGroupRideDeviceProfileUpdated?.Invoke(this, deviceProfile);
        }

        /// <summary>
        /// Marks the profile deleted by setting DeletionDate in local time and updating it in
        /// place, then synchronizes the whole profile type rather than this record; no update event
        /// is raised.
        /// </summary>
        public async Task DeleteDeviceProfileAsync(Models.GroupRide.GroupRideDeviceProfile deviceProfile)
        {
            deviceProfile.DeletionDate = DateTime.Now;
            await groupRideDeviceProfileRepository.Update(deviceProfile);
            await synchronizer.Synchronize<Models.GroupRide.GroupRideDeviceProfile>(Synchronizer2.SyncType.CVC);
        }

        /// <summary>
        /// The repository key is the Guid's default string form, lower-case and hyphenated.
        /// </summary>
        public async Task DeleteGroupSummaryAsync(Guid groupId)
        {
            await groupSummaryRepository.Delete($"{groupId}");
        }

        /// <summary>
        /// A null result from the repository becomes an empty sequence, so callers never see null.
        /// </summary>
        private async Task<IEnumerable<Models.GroupRide.GroupRideDevice>> InternalGetDevicesAsync(bool doSync)
        {
            if (doSync)
                await synchronizer.Synchronize<Models.GroupRide.GroupRideDevice>(Synchronizer2.SyncType.CVC);

            var devices = await groupRideDeviceRepository.GetAll();
            var devicesList = devices?.ToList();
            return devicesList ?? Enumerable.Empty<Models.GroupRide.GroupRideDevice>();
        }

        private async Task<IEnumerable<Models.GroupRide.GroupRideDeviceProfile>> InternalGetDeviceProfilesAsync(bool doSync)
        {
            if (doSync)
                await synchronizer.Synchronize<Models.GroupRide.GroupRideDeviceProfile>(Synchronizer2.SyncType.CVC);

            var deviceProfiles= await groupRideDeviceProfileRepository.GetAll();
            var deviceProfilesList = deviceProfiles?.ToList();
            return deviceProfilesList ?? Enumerable.Empty<Models.GroupRide.GroupRideDeviceProfile>();
        }

        private async Task<IEnumerable<Models.GroupRide.GroupRideDeviceWithProfile>> CreateDeviceWithProfileList(
            IEnumerable<Models.GroupRide.GroupRideDevice> devices,
            IEnumerable<Models.GroupRide.GroupRideDeviceProfile> deviceProfiles)
        {
            // Filled lazily here because GetFirstOrDefaultDeviceProfile below compares device ids
            // against it.
            if (string.IsNullOrEmpty(this.DeviceId))
            {
                var config = configService.CurrentConfiguration;
                DeviceId = config.DeviceGuid.ToString();
            }
            var foundThisDevice = false;
            var deviceWithProfileList = new List<Models.GroupRide.GroupRideDeviceWithProfile>();
            // Fetched once per list build; its phone number and color go only into the profile
            // built for the running device.
            var riderProfile = await riderProfileServiceClient.GetRiderProfile(false);

            //HACK - Many duplicate entries in the device list are being fed back to UI
            var deviceList = devices.Distinct(GroupRideDeviceComparer.Default).ToList();

            foreach (var device in deviceList)
            {
                if (device.DeviceId == DeviceId)
                    foundThisDevice = true;

               var deviceProfile = await GetFirstOrDefaultDeviceProfile(riderProfile ,deviceProfiles, device);
                // Inserting at index 0 reverses the order: devices A, B, C end up as C, B, A.
                deviceWithProfileList.Insert(0, new Models.GroupRide.GroupRideDeviceWithProfile(device, deviceProfile));
            }

            // The running device was not reported remotely, so a device is built from the local id
            // and platform type and given the newest handle and color of a profile with the same
            // device type.
            if (!foundThisDevice)
            {
                var device = new Models.GroupRide.GroupRideDevice()
                {
                    DeviceId = DeviceId,
                    DeviceType = deviceInformationService.GetDeviceType().ToString(),
                };

                var deviceProfile = await GetFirstOrDefaultDeviceProfile(riderProfile, deviceProfiles, device);

                var latestDeviceProfile = await CopyLatestDeviceProfilebyDeviceType(deviceProfile, deviceProfiles);

                // The device name follows the profile handle, which may just have been replaced by
                // the copied one.
                device.Name = latestDeviceProfile.Handle;
                deviceWithProfileList.Insert(0, new Models.GroupRide.GroupRideDeviceWithProfile(device, latestDeviceProfile));
            }

            // Moves the first entry with no vehicle to the end; for example [phone, bike1, bike2],
            // where only the phone has no VehicleId, becomes [bike1, bike2, phone]. Only that
            // first entry moves.
            if (deviceWithProfileList.Count > 1)
            {
                var deviceWithProfile = deviceWithProfileList.FirstOrDefault(x => x.Device.VehicleId == null);
                if (deviceWithProfile != null)
                {
                    deviceWithProfileList.Remove(deviceWithProfile);
                    deviceWithProfileList.Add(deviceWithProfile);
                }
            }

            return deviceWithProfileList;
        }

        /// <summary>
        /// Picks the most recently modified profile of the same device type. Its handle and color
        /// are copied only when the handle is non-empty and not the "this phone" text, and then the
        /// profile is saved and synced through UpdateDeviceProfileAsync. Otherwise the profile
        /// comes back unchanged and is not saved.
        /// </summary>
        private async Task<Models.GroupRide.GroupRideDeviceProfile>CopyLatestDeviceProfilebyDeviceType(Models.GroupRide.GroupRideDeviceProfile newDeviceProfile, IEnumerable<Models.GroupRide.GroupRideDeviceProfile> remoteDeviceProfiles)
        {
            var oldDeviceProfile = remoteDeviceProfiles.OrderByDescending(c => c.LastModifiedDate).FirstOrDefault(c => c.DeviceType == newDeviceProfile.DeviceType);

            if (oldDeviceProfile != null && !string.IsNullOrEmpty(oldDeviceProfile.Handle) && oldDeviceProfile.Handle != StringResources.ThisPhoneText)
            {
                newDeviceProfile.Color = oldDeviceProfile.Color;
                newDeviceProfile.Handle = oldDeviceProfile.Handle;

                await UpdateDeviceProfileAsync(newDeviceProfile);
            }

            return newDeviceProfile;
        }

        /// <summary>
        /// Returns true when the summary lists a device with this non-empty id. With
        /// includeGroupsWithDeviceIdNull set, it also claims the first device record with an empty
        /// id by writing deviceId into it, which changes the summary, and returns true. A null
        /// summary gives false.
        /// </summary>
        private bool FilterByDeviceId(Models.GroupRide.GroupSummary groupSummary, string deviceId, bool includeGroupsWithDeviceIdNull = false)
        {
            if (groupSummary == null)
                return false;

            var ownsRecord = groupSummary?.Devices?.FirstOrDefault(
                                x => !string.IsNullOrEmpty(x.DeviceId) && x.DeviceId == deviceId);

            if (ownsRecord != null)
                return true;

            if (includeGroupsWithDeviceIdNull)
            {
                var groupRecord = groupSummary?.Devices?.FirstOrDefault(
                                    x => string.IsNullOrEmpty(x.DeviceId));

                if (groupRecord != null)
                {
                    groupRecord.DeviceId = deviceId;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A stored profile matches on DeviceId, skipping any whose handle is the "this phone"
        /// text; a match also copies its color and handle onto the device. With no match, a new
        /// profile is returned that is not saved here.
        /// </summary>
        private async Task<Models.GroupRide.GroupRideDeviceProfile> GetFirstOrDefaultDeviceProfile(RiderProfile riderProfile, IEnumerable<Models.GroupRide.GroupRideDeviceProfile> deviceProfiles, Models.GroupRide.GroupRideDevice device)
        {
            //find the existing device by deviceId where handle isn't "this phone"
            var deviceProfile = deviceProfiles.FirstOrDefault(p => p.DeviceId == device.DeviceId && p.Handle != StringResources.ThisPhoneText);
            if (deviceProfile != null)
            {
                device.Color = deviceProfile.Color;
                device.Name = deviceProfile.Handle;
                return deviceProfile;
            }

            // For the running device the type comes from the platform, and the phone and color
            // come from the rider profile; both are null when the rider profile is null.
            if (device.DeviceId == DeviceId)
            {
                //if its "this device" check standard user profile phone service
                return new Models.GroupRide.GroupRideDeviceProfile
                {
                    DeviceId = device.DeviceId,
                    DeviceType = deviceInformationService.GetDeviceType().ToString(),
                    Handle = await BuildHandle(device),
                    PhoneNumber = riderProfile?.PhoneNumber,
                    Color = riderProfile?.RiderColor,
                };
            }
            else
            {
                //Add Default DeviceProfile Like Above
                return new Models.GroupRide.GroupRideDeviceProfile
                {
                    DeviceId = device.DeviceId,
                    DeviceType = device.DeviceType,
                    Handle = await BuildHandle(device),
                };
            }
        }

        /// <summary>
        /// Order of fallbacks: a vehicle name that differs from its model, then a device name that
        /// differs from that model, or the device name alone when there is no vehicle; then the
        /// customer's first name, then the part of the email before '@', else empty. Example:
        /// vehicle Name and Model both "X1", device Name "Blue" gives "Blue". If the vehicle lookup
        /// finds no name, the device name is skipped and the customer profile is tried next.
        /// </summary>
        private async Task<string> BuildHandle(Models.GroupRide.GroupRideDevice device)
        {
            var defaultHandle = string.Empty;

            if (device == null)
                return defaultHandle;

            if (device.VehicleId.HasValue)
            {
                var vehicle = garageService.GetVehicleByGuid(device.VehicleId.Value);
                if (!string.IsNullOrEmpty(vehicle?.Name))
                {
                    if (vehicle.Name != vehicle.Model)
                        return vehicle.Name;

                    if (!string.IsNullOrEmpty(device.Name) && device.Name != vehicle.Model)
                        return device.Name;

                }
            }
            else
            {
                if (!string.IsNullOrEmpty(device.Name))
                    return device.Name;
            }

            var customerProfile = await profileClient.GetCustomerProfile(false);

            if (customerProfile != null && !string.IsNullOrEmpty(customerProfile.FirstName))
            {
                return customerProfile.FirstName;
            }

            var authState =authService.CurrentAuthenticatedUser;

            if (authState!=null)
            {
                if (!string.IsNullOrEmpty(authState.Profile?.Email))
                {
                    // Split returns at least one element, so for a value of the form name@host
                    // this returns name.
                    var emailParts = authState.Profile.Email.Split('@');
                    if (emailParts.Count() > 0)
                    {
                        return emailParts[0];
                    }
                }
            }

            return defaultHandle;
        }

        /// <summary>
        /// Two devices are equal when their DeviceIds are equal, so two null ids also match; a null
        /// device or null id hashes to -1, which agrees with Equals.
        /// </summary>
        private class GroupRideDeviceComparer : IEqualityComparer<Models.GroupRide.GroupRideDevice>
        {
            private static Lazy<GroupRideDeviceComparer> instance = new Lazy<GroupRideDeviceComparer>(() => new GroupRideDeviceComparer());

            public static GroupRideDeviceComparer Default => instance.Value;

            public bool Equals(Models.GroupRide.GroupRideDevice x, Models.GroupRide.GroupRideDevice y)
            {
                return x?.DeviceId == y?.DeviceId;
            }

            public int GetHashCode(Models.GroupRide.GroupRideDevice obj)
            {
                if (obj?.DeviceId == null)
                    return -1;

                return obj.DeviceId.GetHashCode();
            }
        }
    }
}
