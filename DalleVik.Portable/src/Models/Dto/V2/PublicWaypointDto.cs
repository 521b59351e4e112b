/*
 * Extends the waypoint DTO with ride types and tags and converts it to a PublicWaypoint.
 * ConvertToPublicWaypoint gets an empty instance from the virtual CreatePublicWaypoint and passes
 * it to ToPublicWaypoint. That method converts the base waypoint and copies its fields across
 * before adding the two public-only ones.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.Dto.V2
{
    /// <summary>A waypoint that riders share, with its ride types and tags.</summary>
    public class PublicWaypointDto : WaypointDto
    {
        [JsonProperty("rideTypes")]
        public AppSku[] RideTypes { get; set; }

        [JsonProperty("tags")]
        public List<WaypointType> Tags { get; set; }

        public PublicWaypoint ConvertToPublicWaypoint()
        {
            return ToPublicWaypoint(CreatePublicWaypoint());
        }

        /// <summary>Fills the given public waypoint from this DTO and returns it.</summary>
        protected virtual PublicWaypoint ToPublicWaypoint(PublicWaypoint publicWaypoint)
        {
            // A full Waypoint is built only to copy from, so a field added to Waypoint is lost
            // here unless it is also copied below.
            var waypoint = ConvertToWaypoint();
            publicWaypoint.GeoCoordinate = waypoint.GeoCoordinate;
            publicWaypoint.ImageUrl = waypoint.ImageUrl;
            publicWaypoint.Guid = waypoint.Guid;
            publicWaypoint.AppType = waypoint.AppType;
            publicWaypoint.CreationDate = waypoint.CreationDate;
            publicWaypoint.DeletionDate = waypoint.DeletionDate;
            publicWaypoint.Description = waypoint.Description;
            publicWaypoint.LastModifiedDate = waypoint.LastModifiedDate;
            publicWaypoint.Name = waypoint.Name;
            publicWaypoint.RouteId = waypoint.RouteId;
            publicWaypoint.Type = waypoint.Type;
            publicWaypoint.UserId = waypoint.UserId;
            publicWaypoint.IsPublic = waypoint.IsPublic;
            publicWaypoint.RideTypes = RideTypes;
            // Tags becomes the WaypointType array; null Tags gives null.
            publicWaypoint.WaypointType = Tags?.ToArray();
            return publicWaypoint;
        }

        /// <summary>
        /// Subclasses can return a more specific PublicWaypoint, which ToPublicWaypoint then fills.
        /// </summary>
        protected virtual PublicWaypoint CreatePublicWaypoint()
        {
            return new PublicWaypoint();
        }
    }
}
