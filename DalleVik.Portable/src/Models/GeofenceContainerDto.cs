/*
 * Converts a Geofence model to and from the record the server keeps, in which the geofence is a
 * feature collection holding one polygon feature. The constructor writes the points as the
 * polygon's single ring and writes the name, description, area and color as the feature's
 * properties. ConvertToGeofence reads back only the first feature and its first ring. The record's
 * Guid, owner and dates sit outside the collection and map one to one, except that a null creation
 * or modification date is sent as DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    /// <summary>A server record that holds a feature collection.</summary>
    public class FeatureCollectionContainerDto
    {
        public enum FeatureCollectionContainerType
        {
            Geofence
        }

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("type")]
        public FeatureCollectionContainerType Type { get; set; }

        [JsonProperty("ownerEmail")]
        public string OwnerEmail { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("modificationDate")]
        public DateTime ModificationDate { get; set; }

        [JsonProperty("deletionDate")]
        public DateTime? DeletionDate { get; set; }
    }

    /// <summary>A geofence as the server keeps it: one polygon feature whose first ring is the outline.</summary>
    public class GeofenceContainerDto : FeatureCollectionContainerDto
    {
        public GeofenceContainerDto()
        {
        }

        public GeofenceContainerDto(Geofence geofence)
        {
            // A null geofence does not throw; every property keeps its default, including a null
            // FeatureCollection.
            if (geofence == null)
            {
                return;
            }

            Guid = geofence.Guid;
            Type = FeatureCollectionContainerType.Geofence;
            OwnerEmail = geofence.OwnerEmail;
            CreationDate = geofence.CreationDate.GetValueOrDefault();
            ModificationDate = geofence.LastModifiedDate.GetValueOrDefault();
            DeletionDate = geofence.DeletionDate;
            FeatureCollection = new GeofenceFeatureCollectionDto
            {
                Type = FeatureCollectionContainerType.Geofence.ToString(),
                Features = new List<GeofenceFeatureDto>
                {
                    new GeofenceFeatureDto
                    {
                        Geometry = new PolygonGeometryDto
                        {
                            Coordinates = new List<List<double[]>> { (geofence.Points ?? new List<GeoCoordinate>()).Select(p => new[] { p.Longitude, p.Latitude }).ToList() }
                        },
                        Properties = new GeofencePropertiesDto
                        {
                            Id = geofence.Guid.ToString(),
                            FeatureType = FeaturePropertiesDto.PropFeatureType.Geofence.ToString(),
                            Name = geofence.Name,
                            Description = geofence.Description,
                            Area = geofence.Area,
                            Color = geofence.Color
                        }
                    }
                }
            };
        }

        [JsonProperty("featureCollection")]
        public GeofenceFeatureCollectionDto FeatureCollection { get; set; }

        /// <summary>
        /// Reverses the constructor's mapping. If the record has no ring or no properties, those
        /// Geofence fields stay as CreateGeofence made them.
        /// </summary>
        public virtual Geofence ConvertToGeofence()
        {
            var geofence = CreateGeofence();
            geofence.Guid = Guid;
            geofence.OwnerEmail = OwnerEmail;
            geofence.CreationDate = CreationDate;
            geofence.LastModifiedDate = ModificationDate;
            geofence.DeletionDate = DeletionDate;

            var feature = FeatureCollection?.Features?.FirstOrDefault();
            // Only the first ring is read, so any further rings, which GeoJSON uses for holes, are
            // dropped.
            if (feature?.Geometry?.Coordinates?.FirstOrDefault() is List<double[]> ring)
            {
                // Positions with fewer than two numbers are skipped, and any third number (the
                // elevation) is ignored. For example, [10, 60] becomes GeoCoordinate(60, 10),
                // latitude first, matching the order the constructor wrote.
                geofence.Points = ring.Where(c => c.Length >= 2).Select(c => new GeoCoordinate(c[1], c[0])).ToList();
            }

            if (feature?.Properties != null)
            {
                geofence.Name = feature.Properties.Name;
                geofence.Description = feature.Properties.Description;
                geofence.Area = feature.Properties.Area;
                geofence.Color = feature.Properties.Color;
            }

            return geofence;
        }

        /// <summary>
        /// This is overridable so that a subclass can have ConvertToGeofence fill a derived
        /// Geofence type.
        /// </summary>
        protected virtual Geofence CreateGeofence()
        {
            return new Geofence();
        }
    }

    public class GeofenceFeatureCollectionDto
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// The list starts empty, but JSON with "features": null sets it to null, which is why
        /// ConvertToGeofence reads it through the ?. operator.
        /// </summary>
        [JsonProperty("features")]
        public List<GeofenceFeatureDto> Features { get; set; } = new List<GeofenceFeatureDto>();
    }

    public class GeofenceFeatureDto
    {
        [JsonProperty("type")]
        public string Type { get; set; } = "Feature";

        [JsonProperty("geometry")]
        public PolygonGeometryDto Geometry { get; set; }

        [JsonProperty("properties")]
        public GeofencePropertiesDto Properties { get; set; }
    }

    public class GeofencePropertiesDto : FeaturePropertiesDto
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("area")]
        public double? Area { get; set; }

        [JsonProperty("color")]
        public EntityColor? Color { get; set; }
    }
}
