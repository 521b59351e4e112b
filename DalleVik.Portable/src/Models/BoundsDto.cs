/*
 * JSON shapes that describe map areas. BoundsDto turns a Bounds into west, south, east and north
 * edges, plus a modified-after time. The two list DTOs group several boxes under one ride type or
 * under several. BoundingBoxDto names the opposite corners by latitude and longitude instead.
 */
using System;
using System.Collections.Generic;
using DalleVik.Portable.Models.DTOs.Search;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    /// <summary>A box on the map, named by its four sides, and the time after which changes are wanted.</summary>
    public class BoundsDto
    {
        /// <summary>
        /// Maps Left to west, Bottom to south, Right to east and Top to north; ModifiedAfter stays
        /// at its default, DateTime.MinValue, until it is set.
        /// </summary>
        public BoundsDto(Bounds bounds)
        {
            BoxWest = bounds.Left;
            BoxSouth = bounds.Bottom;
            BoxEast = bounds.Right;
            BoxNorth = bounds.Top;
        }

        [JsonProperty("boxWest")]
        public double BoxWest { get; set; }

        [JsonProperty("boxSouth")]
        public double BoxSouth { get; set; }

        [JsonProperty("boxEast")]
        public double BoxEast { get; set; }

        [JsonProperty("boxNorth")]
        public double BoxNorth { get; set; }

        [JsonProperty("modifiedAfter")]
        public DateTime ModifiedAfter { get; set; }
    }

    public class BoundsListDto
    {
        [JsonProperty("rideType")]
        public string RideType { get; set; }

        /// <summary>
        /// This list has a getter only, so callers fill it in place; Newtonsoft still populates an
        /// existing list like this one when reading.
        /// </summary>
        [JsonProperty("bounds")]
        public List<BoundsDto> Bounds { get; } = new List<BoundsDto>();
    }

    public class PublicWaypointsRequestDto
    {
        [JsonProperty("rideTypes")]
        public string[] RideTypes { get; set; }

        [JsonProperty("bounds")]
        public List<BoundsDto> Bounds { get; } = new List<BoundsDto>();
    }

    public class BoundingBoxDto
    {
        [JsonProperty("maxloc")]
        public LatLonDto Maxloc { get; set; }

        [JsonProperty("minloc")]
        public LatLonDto Minloc { get; set; }
    }
}
