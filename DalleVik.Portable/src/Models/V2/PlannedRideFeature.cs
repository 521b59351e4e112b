/*
 * Represents one GeoJSON-style feature of a planned ride, pairing a geometry with a properties
 * object, either of which may be a waypoint, segment or route variant. Its setters follow the
 * model's change pattern: skip equal values, set IsChanged, raise PropertyChanged. Clone makes a
 * new feature that shares the same geometry and properties objects, not copies of them. Equals
 * compares geometry and properties by their concrete types, and DistanceToPoint measures how far a
 * coordinate lies from the line through the segment's first two vertices.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.V2
{
    public class PlannedRideFeature : ModelBase, ICloneable<PlannedRideFeature>
    {
        /// <summary>
        /// Always "Feature". It has no setter or JsonIgnore, so it is written to JSON as the
        /// GeoJSON type tag.
        /// </summary>
        public string Type => "Feature";

        /// <summary>
        /// A null geometry is left out of the JSON rather than written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public PlannedRideGeometry Geometry
        {
            get
            {
                return geometry;
            }
            set
            {
                if (object.Equals(geometry, value))
                {
                    return;
                }
                geometry = value;
                IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Geometry)));
            }
        }
        PlannedRideGeometry geometry;

        public PlannedRideFeatureProperties Properties
        {
            get
            {
                return properties;
            }
            set
            {
                if (object.Equals(properties, value))
                {
                    return;
                }
                properties = value;
                IsChanged = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Properties)));
            }
        }
        PlannedRideFeatureProperties properties;

        public PlannedRideFeature Clone()
        {
            PlannedRideFeature clone = new PlannedRideFeature();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Assigns the same geometry and properties references, so a change made inside either
        /// object shows through both the clone and this feature.
        /// </summary>
        public void PopulateClone(PlannedRideFeature clone)
	    {
		    clone.Geometry = this.Geometry;
		    clone.Properties = this.Properties;
	    }

        /// <summary>
        /// Overloads Equals for this type rather than overriding Equals(object), so only calls
        /// typed to PlannedRideFeature reach it.
        /// </summary>
        public bool Equals(PlannedRideFeature feature)
        {
            if (Type != feature.Type)
            {
                return false;
            }

            // Rejects the pair when only one geometry is null or their runtime types differ; two
            // null geometries pass to the properties check.
            if ((Geometry == null && feature.Geometry != null) ||
            (Geometry != null && feature.Geometry == null) ||
            (Geometry != null && feature.Geometry != null && Geometry.GetType() != feature.Geometry.GetType()))
            {
                return false;
            }

            // Only line-string and point geometries are compared by value; any other geometry of
            // matching type is treated as equal.
            if (Geometry != null && feature.Geometry != null)
            {
                if (feature.Geometry.GetType() == typeof(PlannedRideLineStringGeometry))
                {
                    var geo1 = (PlannedRideLineStringGeometry)Geometry;
                    var geo2 = (PlannedRideLineStringGeometry)feature.Geometry;
                    if (!geo1.Equals(geo2))
                    {
                        return false;
                    }
                }
                if (feature.Geometry.GetType() == typeof(PlannedRidePointGeometry))
                {
                    var geo1 = (PlannedRidePointGeometry)Geometry;
                    var geo2 = (PlannedRidePointGeometry)feature.Geometry;
                    if (!geo1.Equals(geo2))
                    {
                        return false;
                    }
                }
            }

            // Properties must share the same runtime type before the typed comparisons below are
            // made.
            if (Properties.GetType() != feature.Properties.GetType())
            {
                return false;
            }

            if (feature.Properties.GetType() == typeof(PlannedRideFeatureWaypointProperties))
            {
                var prop1 = (PlannedRideFeatureWaypointProperties)Properties;
                var prop2 = (PlannedRideFeatureWaypointProperties)feature.Properties;
                if (!prop1.Equals(prop2))
                {
                    return false;
                }
            }
            else if (feature.Properties.GetType() == typeof(PlannedRideFeatureSegmentProperties))
            {
                var prop1 = (PlannedRideFeatureSegmentProperties)Properties;
                var prop2 = (PlannedRideFeatureSegmentProperties)feature.Properties;
                if (!prop1.Equals(prop2))
                {
                    return false;
                }
            }
            else if (feature.Properties.GetType() == typeof(PlannedRideFeatureRouteProperties))
            {
                var prop1 = (PlannedRideFeatureRouteProperties)Properties;
                var prop2 = (PlannedRideFeatureRouteProperties)feature.Properties;
                if (!prop1.Equals(prop2))
                {
                    return false;
                }
            }

            // Properties of a type other than waypoint, segment or route are not compared, so
            // matching types alone count as equal.
            return true;
        }

        /// <summary>
        /// Requires line-string geometry with at least two coordinates, and uses only the first
        /// two, even on a longer line.
        /// </summary>
        public double DistanceToPoint(GeoCoordinate point)
        {
            GeoCoordinate start = ((PlannedRideLineStringGeometry)Geometry).Coordinates[0];
            GeoCoordinate end = ((PlannedRideLineStringGeometry)Geometry).Coordinates[1];
            // Twice the area of the triangle made by the two vertices and the point, treating
            // latitude and longitude as flat x and y.
            double distanceNumerator = System.Math.Abs((end.Latitude - start.Latitude) * (start.Longitude - point.Longitude) - (start.Latitude - point.Latitude) * (end.Longitude - start.Longitude));
            // The length of the segment in degrees; if both vertices coincide it is 0 and the
            // division gives NaN or infinity rather than throwing.
            double distanceDenominator = System.Math.Sqrt(System.Math.Pow(end.Latitude - start.Latitude, 2) + System.Math.Pow(end.Longitude - start.Longitude, 2));
            // The result is the perpendicular distance to the infinite line, not to the segment,
            // and is in degrees rather than meters.
            return distanceNumerator / distanceDenominator;
        }
    }
}
