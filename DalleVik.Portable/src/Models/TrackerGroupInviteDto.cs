/*
 * Maps a TrackerGroupInvite to the JSON shape that calls it a rider group invite, and back. The
 * constructor and ConvertToTrackerGroupInvite copy the same three fields under swapped names.
 */
using Newtonsoft.Json;
using System;

namespace DalleVik.Portable.Models
{
    public class TrackerGroupInviteDto
    {
        public TrackerGroupInviteDto() { }
        /// <summary>
        /// The input must not be null. Null ids or dates are still written to the JSON as null,
        /// since these properties set no NullValueHandling.
        /// </summary>
        public TrackerGroupInviteDto(TrackerGroupInvite trackerGroupInvite)
        {
            RiderGroupId = trackerGroupInvite.TrackerGroupId;
            RiderGroupInviteId = trackerGroupInvite.TrackerGroupInviteId;
            CreatedTimestamp = trackerGroupInvite.CreationDate;
        }

        [JsonProperty(PropertyName = "riderGroupInviteId")]
        public Guid? RiderGroupInviteId { get; set; }

        [JsonProperty(PropertyName = "riderGroupId")]
        public Guid? RiderGroupId { get; set; }

        [JsonProperty(PropertyName = "createdTimestamp")]
        public DateTime? CreatedTimestamp { get; set; }

        public TrackerGroupInvite ConvertToTrackerGroupInvite()
        {
            return new TrackerGroupInvite
            {
                TrackerGroupId = RiderGroupId,
                TrackerGroupInviteId = RiderGroupInviteId,
                CreationDate = CreatedTimestamp,
            };
        }



    }
}
