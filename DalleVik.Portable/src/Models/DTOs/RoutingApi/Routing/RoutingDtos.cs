/*
 * Request and response shapes for a routing service. A request lists start and end coordinate
 * pairs, a vehicle profile and allowed trail types, along with optional distance and timeout
 * limits and tracks given as raw JSON objects. The response holds one or more results. Each result
 * is a list of segment features, each with a geometry and that segment's distance, duration and
 * elevation range.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models.DTOs.RoutingApi.Routing
{
    /// <summary>A route request: the stop-to-stop segments and how the route may use trails.</summary>
    public class RoutingRequestDto
    {
        public IEnumerable<RoutingRequestSegmentDto> Segments { get; set; }
        public string VehiclePerformanceProfile { get; set; }
        public IEnumerable<string> TrailTypes { get; set; }
        public int? AcceptableDistanceOffTrail { get; set; }
        public int? SnapToTrailDistance { get; set; }
        public int? RouteGenerationTimeout { get; set; }
        /// <summary>
        /// JObject lets tracks pass through as arbitrary JSON without a typed model.
        /// </summary>
        public IEnumerable<JObject> UserTracks { get; set; }
    }

    public class RoutingRequestSegmentDto
    {
        public double StartLatitude { get; set; }
        public double StartLongitude { get; set; }
        public double EndLatitude { get; set; }
        public double EndLongitude { get; set; }
    }

    /// <summary>The routes found, each a list of GeoJSON line segments (longitude, latitude).</summary>
    public class RoutingResponseDto
    {
        /// <summary>
        /// Results and Features start as empty lists, so a response that omits them reads as no
        /// routes rather than null.
        /// </summary>
        public List<RoutingResultDto> Results { get; set; } = new List<RoutingResultDto>();

        public class RoutingResultDto
        {
            public List<SegmentFeatureDto> Features { get; set; } = new List<SegmentFeatureDto>();
        }

        public class SegmentFeatureDto
        {
            public LineStringGeometryDto Geometry { get; set; }
            public SegmentPropertiesDto Properties { get; set; }
        }

        public class SegmentPropertiesDto
        {
            public string SegmentType { get; set; }
            public double? Distance { get; set; }
            /// <summary>
            /// The measures are nullable, so a segment without one stays null rather than zero.
            /// </summary>
            public double? Duration { get; set; }
            public double? MinElevation { get; set; }
            public double? MaxElevation { get; set; }
        }
    }
}
