/*
 * Change-tracked, synchronizable model of one device taking part in a group ride, tied to an
 * optional vehicle. Each setter ignores a value equal to the current one; otherwise it stores the
 * value, sets IsChanged and calls OnChanged. For sync, conflicts always take the other copy, and a
 * record that exists only locally or is soft-deleted on either side is deleted locally. ToDto
 * copies the server-facing fields and leaves out IsCurrentDevice and TimeStamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Attributes;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Models.GroupRide
{
    public class GroupRideDevice : ModelBase, ISynchronizableWithSyncScenarioOverride
    {
        private Guid? vehicleId;
        private IEnumerable<StockImage> stockImages;
        private string deviceId;
        private string deviceType;
        private bool isCurrentDevice;
        private IDictionary<string, JToken> extensionData;
        private DateTime? timeStamp;

        public Guid? VehicleId
        {
            get { return vehicleId; }
            set
            {
                // The early return means IsChanged and OnChanged react only to real changes.
                // Nullable comparison treats two nulls as equal, and null as different from any
                // Guid.
                if (VehicleId == value) return;
                vehicleId = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public IEnumerable<StockImage> StockImages
        {
            get { return stockImages; }
            set
            {
                // Uses object.Equals, so a collection type that does not override Equals counts as
                // changed whenever a different instance is assigned, even if it holds the same
                // items.
                if (Equals(StockImages, value)) return;
                stockImages = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Device id
        /// </summary>
        public string DeviceId
        {
            get { return deviceId; }
            set
            {
                // The comparison is ordinal and case-sensitive, so "Phone" and "phone" count as a
                // change. Two nulls count as equal.
                if (string.Equals(deviceId, value)) return;
                deviceId = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Device Type information
        /// </summary>
        public string DeviceType
        {
            get { return deviceType; }
            set
            {
                if (string.Equals(deviceType, value)) return;
                deviceType = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Is the device associated with the device profile, also known as locally created?
        /// </summary>
        public bool IsCurrentDevice
        {
            get { return isCurrentDevice; }
            set
            {
                if (isCurrentDevice == value) return;
                isCurrentDevice = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the extension data.
        /// </summary>
        /// <value>The extension data.</value>
        public IDictionary<string, JToken> ExtensionData
        {
            get { return extensionData; }
            set
            {
                // The dictionary is compared with object.Equals, and the new instance is stored as
                // given, not copied.
                if (Equals(extensionData, value)) return;
                extensionData = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public DateTime? TimeStamp
        {
            get { return timeStamp; }
            set
            {
                // The nullable DateTime comparison compares ticks only, not Kind, and treats null
                // as different from any time.
                if (TimeStamp == value) return;
                timeStamp = value;
                IsChanged = true;
                OnChanged();
            }
        }

        [OmitFromInstrumentation]
        public override ConflictResult ResolveConflict<T>(T other, out T applicableModel)
        {
            // Every conflict resolves in favour of the other copy, whatever its contents.
            applicableModel = other;
            return ConflictResult.Take;
        }

        public GroupRideDeviceDto ToDto()
        {
            // Null StockImages become an empty sequence, so the DTO never receives null for them.
            // The Select is lazy, so each StockImage.ToDto runs only when the DTO's sequence is
            // enumerated. Name is the inherited ModelBase member, and ExtensionData is passed as
            // the same dictionary reference.
            return new GroupRideDeviceDto
                {
                    VehicleId = VehicleId,
                    StockImages = StockImages?.Select(x => x.ToDto()) ?? Enumerable.Empty<StockImageDto>(),
                    Name = Name,
                    DeviceId = DeviceId,
                    DeviceType = DeviceType,
                    ExtensionData = ExtensionData
                };
        }

        /// <summary>
        /// Overrides the action to take for a particular sync scenario.
        /// </summary>
        /// <returns>The for scenario.</returns>
        /// <param name="scenario">Scenario.</param>
        public SyncAction? OverrideForScenario(SyncScenario scenario)
        {
            // The four local-only or soft-deleted scenarios all force LocalDelete, so these
            // records are dropped from the local store. RequiresDeconfliction and any other
            // scenario return null, which supplies no override.
            switch (scenario)
            {
                case SyncScenario.OnlyExistsLocally:
                case SyncScenario.LocalSoftDeleted:
                case SyncScenario.RemoteSoftDeleted:
                case SyncScenario.BothSoftDeleted:
                    return SyncAction.LocalDelete;
                case SyncScenario.RequiresDeconfliction:
                default:
                    return null;
            }
        }
    }
}
