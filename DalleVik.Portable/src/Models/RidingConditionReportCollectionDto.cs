/*
 * Wraps one riding condition report as a GeoJSON feature collection that holds a single point
 * feature, keyed by the report's Guid. The constructor builds that collection from a report, and
 * ConvertToConditionReport reads it back. Conversion takes only the first feature and tolerates
 * missing geometry or properties. On both paths coordinates follow GeoJSON order, longitude before
 * latitude.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    /// <summary>A riding condition report as the server keeps it: one GeoJSON point feature.</summary>
    public class RidingConditionReportCollectionDto
    {
        public RidingConditionReportCollectionDto()
        {
        }

        /// <summary>
        /// The collection Type and the feature's FeatureType both carry the RideCondition name, and
        /// the report's Guid is written again as the feature Id.
        /// </summary>
        public RidingConditionReportCollectionDto(RidingConditionReport report)
        {
            Guid = report.Guid;
            FeatureCollection = new FeatureCollectionDto
            {
                Type = FeaturePropertiesDto.PropFeatureType.RideCondition.ToString(),
                Features = new List<FeatureDto>
                {
                    new FeatureDto
                    {
                        // GeoJSON order: a report at latitude 45.1, longitude -93.2 is written as
                        // [-93.2, 45.1].
                        Geometry = new PointGeometryDto { Coordinates = new[] { report.GeoCoordinate.Longitude, report.GeoCoordinate.Latitude } },
                        Properties = new RidingConditionReportPropertiesDto
                        {
                            Id = report.Guid.ToString(),
                            FeatureType = FeaturePropertiesDto.PropFeatureType.RideCondition.ToString(),
                            Condition = report.Condition,
                            Description = report.Description,
                            ReportedTime = report.ReportedTime,
                            ReportedByRider = report.ReportedByRider,
                            ReportedByRiderId = report.ReportedByRiderId,
                            RideType = report.RideType.ToString(),
                            FlaggedByRiderIds = report.FlaggedByRiderIds
                        }
                    }
                }
            };
        }

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("featureCollection")]
        public FeatureCollectionDto FeatureCollection { get; set; }

        /// <summary>Reads the first feature; coordinates are longitude then latitude.</summary>
        public RidingConditionReport ConvertToConditionReport()
        {
            var report = new RidingConditionReport { Guid = Guid };
            // A null collection, a null feature list or an empty list leaves feature null, and the
            // report then carries only its Guid.
            var feature = FeatureCollection?.Features?.FirstOrDefault();
            // With fewer than two coordinates, GeoCoordinate stays as the new report set it.
            if (feature?.Geometry is PointGeometryDto point && point.Coordinates?.Length >= 2)
            {
                // Index 1 is latitude and index 0 is longitude, which reverses the order the
                // constructor wrote.
                report.GeoCoordinate = new GeoCoordinate(point.Coordinates[1], point.Coordinates[0]);
            }

            if (feature?.Properties is RidingConditionReportPropertiesDto properties)
            {
                report.Condition = properties.Condition;
                report.Description = properties.Description;
                report.ReportedTime = properties.ReportedTime;
                report.ReportedByRider = properties.ReportedByRider;
                report.ReportedByRiderId = properties.ReportedByRiderId;
                // RideType was written with ToString, so the enum name parses back. An unknown or
                // null name leaves the report's own RideType.
                if (Enum.TryParse(properties.RideType, out AppSku rideType))
                {
                    report.RideType = rideType;
                }

                // A null list keeps whatever list the new report already holds instead of
                // overwriting it with null.
                if (properties.FlaggedByRiderIds != null)
                {
                    report.FlaggedByRiderIds = properties.FlaggedByRiderIds;
                }
            }

            return report;
        }
    }

    /// <summary>
    /// The properties of a condition feature; Properties must hold this runtime type for
    /// ConvertToConditionReport to read them.
    /// </summary>
    public class RidingConditionReportPropertiesDto : FeaturePropertiesDto
    {
        [JsonProperty("condition")]
        public int Condition { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("reportedTime")]
        public DateTime ReportedTime { get; set; }

        [JsonProperty("reportedByRider")]
        public string ReportedByRider { get; set; }

        [JsonProperty("reportedByRiderId")]
        public string ReportedByRiderId { get; set; }

        [JsonProperty("rideType")]
        public string RideType { get; set; }

        [JsonProperty("flaggedByRiderIds")]
        public List<string> FlaggedByRiderIds { get; set; }
    }
}
