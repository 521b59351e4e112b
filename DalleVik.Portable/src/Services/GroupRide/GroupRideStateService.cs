/*
 * Builds the list of group-ride devices the user can choose from. It reads devices with profiles
 * from the device service and keeps this phone's own device plus vehicle devices. Each vehicle
 * gets its privacy settings, and each device gets a location-sharing flag taken from the joined
 * groups. The sorted result goes into the Devices view model. The current device id comes from
 * configuration and is cached once it is non-null. The constructor starts loading the current
 * device profile in the background, so CurrentGroupRideDeviceProfile can still be null for a while
 * after construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PropertyChanged;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Services.GroupRide
{
    [AddINotifyPropertyChangedInterface]
    public class GroupRideStateService : IGroupRideStateService
    {
        private readonly IGroupListUpdater groupListUpdater;
        private readonly IGroupRideDeviceService groupRideDeviceService;
        private readonly IVehiclePrivacySettingsService vehiclePrivacySettingsService;
        private readonly IGarageService garageService;
        private readonly IFeatureService featureService;
        private readonly IConfigurationService configService;
        private readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// Cached device id. It stays null until configuration is available, so GetCurrentDeviceId
        /// checks configuration again on every call until then.
        /// </summary>
        private string currentDeviceId;

        private bool showDebugInfo = false;

        public ISelectableGroupRideDeviceListViewModel Devices { get; protected set; }

        /// <summary>
        /// The result is false when Devices is null, because a lifted null compared with 1 is
        /// false.
        /// </summary>
        public bool HasMultipleDevices => featureService.IsGroupRideMultiDeviceEnabled() && Devices?.Count > 1;

        public GroupRideDeviceWithProfile CurrentGroupRideDeviceProfile { get; protected set; }

        public List<GroupRideDeviceWithProfile> ValidDevices { get; protected set; }

        public GroupRideStateService(
            IGroupListUpdater groupListUpdater,
            IGroupRideDeviceService groupRideDeviceService,
            IVehiclePrivacySettingsService vehiclePrivacySettingsService,
            IGarageService garageService,
            IFeatureService featureService,
            IConfigurationService configService,
            ISelectableGroupRideDeviceListViewModel selectableGroupRideDeviceListViewModel,
            IThreadInvocationHelper threadHelper)
        {
            this.groupListUpdater = groupListUpdater;
            this.groupRideDeviceService = groupRideDeviceService;
            this.vehiclePrivacySettingsService = vehiclePrivacySettingsService;
            this.garageService = garageService;
            this.featureService = featureService;
            this.configService = configService;
            this.threadHelper = threadHelper;

            this.Devices = selectableGroupRideDeviceListViewModel;

            // The task is not awaited, so construction returns before
            // CurrentGroupRideDeviceProfile is set.
            threadHelper.InvokeOnBackgroundThread(async () => await this.GetCurrentDeviceProfile()).Forget();
        }

        public async Task UpdateDevices()
        {
            // This local hides the cached field of the same name and may be null if configuration
            // was not yet available.
            string currentDeviceId = await GetCurrentDeviceId();

            // Keeps only the device whose id matches this phone and devices whose type equals the
            // Vehicle display value. All other devices are dropped before the loop.
            var devices = (await groupRideDeviceService.GetDevicesWithProfileAsync(true))
                .Where(c => c.Device.DeviceId == currentDeviceId || c.Device.DeviceType == DeviceType.Vehicle.GetDisplayValue());

            // A new list replaces the previous one on each call, so anyone holding the old
            // reference keeps the old contents.
            ValidDevices = new List<GroupRideDeviceWithProfile>();

            // Deferred query over garage members, evaluated again for each vehicle lookup below.
            var garageVehicles = this.garageService.GarageMembers.OfType<Vehicle>();

            foreach (GroupRideDeviceWithProfile device in devices)
            {
                if (device.Device.DeviceType == DeviceType.Vehicle.GetDisplayValue())
                {
                    var vehicle = garageVehicles.FirstOrDefault(c => c.Vin == device.Device.DeviceId);
                    if (vehicle == null)
                    {
                        // A vehicle device whose id matches no garage VIN is skipped entirely and
                        // never reaches ValidDevices or the view model.
                        continue;
                    }

                    // Default settings with location services on, kept when the privacy service
                    // returns null.
                    device.PrivacySettings = new VehiclePrivacySettings { LocationServicesDisabled = false };
                    var privacySettings = await vehiclePrivacySettingsService.Get(vehicle, false);
                    if (privacySettings != null)
                    {
                        device.PrivacySettings = privacySettings;
                    }

                    // Sets the VIN on whichever settings object ended up assigned, the default or
                    // the fetched one.
                    device.PrivacySettings.Vin = vehicle.Vin;
                }

                if (device.Device.DeviceId == currentDeviceId)
                {
                    // The flag is only ever set to true here, never cleared.
                    device.Device.IsCurrentDevice = true;
                }

                // Produces one sequence per joined group, holding that group's entries whose
                // DeviceId matches this device. The sequence is empty when the group does not list
                // the device.
                var membershipsSummaryDevices =
                    this.groupListUpdater.JoinedGroups
                        .Select(grpSummaryDevice => grpSummaryDevice.Devices
                            .Where(summaryDevice => summaryDevice.DeviceId == device.Device.DeviceId))
                        .ToList();

                // True if any group has a matching entry that is sharing. For example, group A
                // with the entry not sharing and group B with it sharing gives true.
                device.IsSharingLocation =
                    membershipsSummaryDevices.Where(g => g.Any(c => c.IsSharing)).Any();

                ValidDevices.Add(device);
            }

            // Orders the current device first, since descending order on a bool puts true before
            // false. The rest are ordered by device type string and then by name.
            this.Devices.SetItems(
                ValidDevices
                    .OrderByDescending(d => d.Device.IsCurrentDevice)
                    .ThenBy(d => d.Device.DeviceType)
                    .ThenBy(d => d.Device.Name));
        }

        public Task<string> GetCurrentDeviceId()
        {
            if (this.currentDeviceId == null)
            {
                var configuration = this.configService.CurrentConfiguration;

                if (configuration != null)
                {
                    this.currentDeviceId = configuration.DeviceGuid.ToString();
                }
            }

            // Returns a completed task, whose value is null while configuration is unavailable.
            return Task.FromResult(this.currentDeviceId);
        }

        public async Task GetCurrentDeviceProfile()
        {
            var profile = await this.groupRideDeviceService.GetDeviceWithProfileAsync(await GetCurrentDeviceId());
            this.CurrentGroupRideDeviceProfile = profile;
        }
    }
}
