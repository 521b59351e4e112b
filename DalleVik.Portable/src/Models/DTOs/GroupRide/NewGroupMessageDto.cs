/*
 * The body a device sends to post one or more messages to a ride group. Each message carries its
 * own ID, text segments, send time and optional position.
 */
using System;

namespace DalleVik.Portable.Models.DTOs.GroupRide
{
    /// <summary>Messages a device sends to a ride group.</summary>
    public class NewGroupMessageDto
    {
        public Guid GroupdId { get; set; }

        public string DeviceId { get; set; }

        public MessageDto[] Messages { get; set; }

        public class MessageDto
        {
            public Guid MessageId { get; set; }

            public string[] MessageSegments { get; set; }

            public long SentAt { get; set; }

            /// <summary>
            /// Latitude and Longitude are nullable, so a message can be sent without a position.
            /// </summary>
            public double? Latitude { get; set; }

            public double? Longitude { get; set; }
        }
    }
}
