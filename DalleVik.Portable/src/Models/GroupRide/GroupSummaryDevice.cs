/*
 * Plain record of one device's membership in a group, with its sharing flag and extension data.
 * ToDto copies all four values one-to-one into the DTO. The DTO receives the same dictionary
 * instance, not a copy.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Attributes;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;

namespace DalleVik.Portable.Models.GroupRide
{
    public class GroupSummaryDevice
    {
        /// <summary>
        /// Group's guid
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// Device Id
        /// </summary>
        public string DeviceId { get; set; }

        public bool IsSharing { get; set; }

        /// <summary>
        /// Gets or sets the extension data.
        /// </summary>
        /// <value>The extension data.</value>
        public IDictionary<string, JToken> ExtensionData { get; set; }

        [OmitFromInstrumentation]
        public GroupSummaryDeviceDto ToDto()
        {
            var retVal = new GroupSummaryDeviceDto
            {
                GroupId = GroupId,
                DeviceId = DeviceId,
                IsSharing = IsSharing,
                ExtensionData = ExtensionData
            };

            return retVal;
        }
    }
}
