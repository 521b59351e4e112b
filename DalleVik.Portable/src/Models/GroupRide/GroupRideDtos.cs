/*
 * Carries group ride data between the app and its server. GroupDto and GroupStatusDto turn server
 * replies into app models, while the create, update and status DTOs are built from app models for
 * requests. The extension methods convert positions and fold the other riders' updates into the
 * rider's own status. Converters that take a sequence treat null as empty, while constructors that
 * take a model dereference it and need it non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Models.GroupRide
{
    /// <summary>A ride group as the group ride server sends it.</summary>
    public class GroupDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Size { get; set; }
        public bool? IsActive { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsHidden { get; set; }
        public bool Joined { get; set; }
        public string InviteUrl { get; set; }
        public string OwnerId { get; set; }

        /// <summary>
        /// The DTO has no Passcode or DeviceId, so the resulting Group does not get those set.
        /// </summary>
        public Group ToGroup()
        {
            return new Group { Id = Id, Name = Name, Size = Size, IsActive = IsActive, IsPrivate = IsPrivate, IsHidden = IsHidden, Joined = Joined, InviteUrl = InviteUrl, OwnerId = OwnerId };
        }

        /// <summary>
        /// A null sequence gives an empty list and null entries are skipped, so two groups plus a
        /// null yield two Group objects.
        /// </summary>
        public static List<Group> ToGroups(IEnumerable<GroupDto> groups)
        {
            return groups?.Where(g => g != null).Select(g => g.ToGroup()).ToList() ?? new List<Group>();
        }
    }

    /// <summary>A new group; a private group carries its passcode.</summary>
    public class GroupCreateDto
    {
        /// <summary>
        /// Copies the passcode whether or not the group is private. A null group throws.
        /// </summary>
        public GroupCreateDto(Group group)
        {
            Name = group.Name;
            IsPrivate = group.IsPrivate;
            Passcode = group.Passcode;
            DeviceId = group.DeviceId;
        }

        public string Name { get; set; }
        public bool IsPrivate { get; set; }
        public string Passcode { get; set; }
        public string DeviceId { get; set; }
    }

    /// <summary>A membership change: joining with a passcode or an invitation code, or a status.</summary>
    public class GroupUpdateDto
    {
        /// <summary>
        /// Leaves every field null; callers set what a request needs, such as InvideCode, which
        /// neither constructor fills.
        /// </summary>
        public GroupUpdateDto()
        {
        }

        /// <summary>
        /// Copies the group's passcode and device id and sets Status to "Active".
        /// </summary>
        public GroupUpdateDto(Group group)
        {
            Passcode = group.Passcode;
            DeviceId = group.DeviceId;
            Status = "Active";
        }

        public string Status { get; set; }
        public string Passcode { get; set; }
        public string InvideCode { get; set; }
        public string DeviceId { get; set; }
    }

    /// <summary>A group's members.</summary>
    public class GroupStatusDto
    {
        public List<GroupMember> Members { get; set; }

        /// <summary>
        /// Returns the Members list itself rather than a copy, or a new empty list when Members is
        /// null.
        /// </summary>
        public List<GroupMember> ToGroupMembers()
        {
            return Members ?? new List<GroupMember>();
        }
    }

    /// <summary>The rider's own status as posted to the group ride server.</summary>
    public class StatusUpdateDto
    {
        /// <summary>
        /// The status argument must not be null, but a null leaderStatus just leaves LeaderId null.
        /// IsUtf8 and MessageMaxBytes are not set here, so they stay false and 0 until assigned.
        /// </summary>
        public StatusUpdateDto(GroupRideStatus status, GroupRideLeaderStatus leaderStatus, List<TimeStampedPositionDto> positions, string deviceId, DeviceType deviceType, string deviceName, string vehicleDeviceId, DateTime? lastKnownLeaderTime)
        {
            RiderId = status.RiderId;
            Handle = status.Handle;
            Email = status.Email;
            Phone = status.Phone;
            Color = status.Color;
            Speed = status.Speed;
            Heading = status.Heading;
            VehicleType = status.VehicleType;
            Groups = status.Groups;
            Positions = positions;
            LeaderId = leaderStatus?.LeaderId;
            LastKnownLeaderTime = lastKnownLeaderTime;
            DeviceId = deviceId;
            DeviceType = deviceType;
            DeviceName = deviceName;
            VehicleDeviceId = vehicleDeviceId;
            // The constructor always gives Faults a list: it holds "helpAlert" while the rider is
            // in a help alert and is empty otherwise.
            Faults = status.IsInHelpAlert ? new List<string> { "helpAlert" } : new List<string>();
        }

        public string RiderId { get; set; }
        public string Handle { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public EntityColor? Color { get; set; }
        public Speed Speed { get; set; }
        public Angle Heading { get; set; }
        public string VehicleType { get; set; }
        public List<Guid> Groups { get; set; }
        public List<TimeStampedPositionDto> Positions { get; set; }
        public string LeaderId { get; set; }
        public DateTime? LastKnownLeaderTime { get; set; }
        public string DeviceId { get; set; }
        public DeviceType DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string VehicleDeviceId { get; set; }
        public List<string> Faults { get; set; }
        public bool IsUtf8 { get; set; }
        public int MessageMaxBytes { get; set; }
    }

    /// <summary>The server's answer to a status post: the other riders' updates and the message rooms.</summary>
    public class GroupStatusUpdateDto
    {
        public List<GroupStatusUpdate> Updates { get; set; } = new List<GroupStatusUpdate>();

        /// <summary>
        /// Unlike Updates, this has no default, so a reply without message rooms leaves it null;
        /// ToListGroupMessageRoom turns that into an empty list.
        /// </summary>
        public List<GroupMessageRoomDto> MessageRooms { get; set; }

        public List<GroupMessageRoom> ToListGroupMessageRoom()
        {
            return MessageRooms?.Select(r => r.ToGroupMessageRoom()).ToList() ?? new List<GroupMessageRoom>();
        }
    }

    public static class GroupStatusUpdateExtensions
    {
        /// <summary>
        /// Copies the latitude, longitude and time of each position. A null sequence gives an empty
        /// list.
        /// </summary>
        public static List<TimeStampedPositionDto> ToPositions(this IEnumerable<TimeStampedPosition> positions)
        {
            return positions?.Select(p => new TimeStampedPositionDto { Latitude = p.Latitude, Longitude = p.Longitude, Time = p.Time }).ToList() ?? new List<TimeStampedPositionDto>();
        }

        /// <summary>Puts the other riders' updates into the rider's own status as its nearby riders.</summary>
        public static GroupRideStatus ToGroupRideStatus(this IEnumerable<GroupStatusUpdate> updates, GroupRideStatus status)
        {
            // Drops null updates and the rider's own echo by matching DeviceId. For example, with
            // DeviceId "A" and updates from "A" and "B", only "B" becomes a nearby rider. A null
            // sequence sets NearbyRiders to an empty list.
            status.NearbyRiders = updates?.Where(u => u != null && u.DeviceId != status.DeviceId).Select(u => u.ToGroupRideStatus()).ToList() ?? new List<GroupRideStatus>();
            // Returns the same object it was given, now changed, not a copy.
            return status;
        }
    }
}
