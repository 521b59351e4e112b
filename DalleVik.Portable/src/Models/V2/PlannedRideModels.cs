/*
 * Models the properties and geometries of planned-ride features, and turns their JSON back into
 * the right concrete classes. Two read-only converters load each JSON object into a JObject, pick
 * a subclass from a discriminator string (FeatureType for properties, Type for geometry), then let
 * the serializer populate that instance; writing falls through to default serialization. The
 * property classes raise PropertyChanged only when a setter receives a value that differs from the
 * stored one, and they compare by hand through Equals overloads. Smaller types key, index and hold
 * route segments and label waypoints for display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.V2
{
    /// <summary>
    /// Attaching the converter here makes Json.NET build the subclass named by FeatureType whenever
    /// a PlannedRideFeatureProperties is deserialized, instead of the base type.
    /// </summary>
    [JsonConverter(typeof(PlannedRideFeaturePropertiesConverter))]
    public class PlannedRideFeatureProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// Each new instance gets a fresh Guid; deserialization keeps it only when the JSON has no
        /// Id, because Populate sets just the properties it finds.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private string _featureType;
        /// <summary>
        /// Holds whatever dictionary the serializer or caller assigns; it may stay null, and Equals
        /// handles that case explicitly.
        /// </summary>
        private IDictionary<string, JToken> _extensionData;

        public Guid Id
        {
            get => _id;
            set
            {
                // Guid value equality, so reassigning the same Id raises no event.
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        ///     For possible values see <see cref="FeatureTypes" />
        /// </summary>
        public string FeatureType
        {
            get => _featureType;
            set
            {
                // Ordinal comparison, so "Waypoint" and "waypoint" count as different values and
                // switching between them raises a change.
                if (String.Equals(_featureType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _featureType = value;
                OnPropertyChanged(nameof(FeatureType));
            }
        }

        public IDictionary<string, JToken> ExtensionData
        {
            get => _extensionData;
            set
            {
                // The static Equals falls back to the dictionary's own Equals, so a new dictionary
                // instance with the same entries still replaces the old one and raises a change
                // unless its type overrides Equals.
                if (Equals(ExtensionData, value))
                {
                    return;
                }

                _extensionData = value;
                OnPropertyChanged(nameof(ExtensionData));
            }
        }

        /// <summary>
        /// The member names, through ToString, are the exact strings stored in FeatureType and
        /// matched by the converter, so renaming a member changes the JSON discriminator.
        /// </summary>
        public enum FeatureTypes
        {
            PlannedTrack,
            RouteSegment,
            Waypoint,
            Viapoint
        }

        /// <summary>
        /// An overload, not an override of object.Equals, so collections and the static Equals
        /// calls in setters never reach it; it needs a non-null argument and checks Id, then
        /// FeatureType, then ExtensionData.
        /// </summary>
        public bool Equals(PlannedRideFeatureProperties properties)
        {
            if (!Id.Equals(properties.Id))
            {
                return false;
            }

            if (FeatureType != properties.FeatureType)
            {
                return false;
            }

            if (ExtensionData == null && properties.ExtensionData == null)
            {
                return true;
            }

            if (ExtensionData != null && properties.ExtensionData == null || ExtensionData == null && properties.ExtensionData != null)
            {
                return false;
            }

            // SequenceEqual walks both dictionaries in enumeration order, so the same entries held
            // in a different order compare unequal, and differing counts also give false.
            return ExtensionData.SequenceEqual(properties.ExtensionData);
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by every setter in this class and its subclasses after the field is updated, so
        /// handlers read the new value.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class PlannedRideFeaturePropertiesConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Json.NET does not call WriteJson and writes these objects with its
        /// default serialization.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PlannedRideFeatureProperties);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException("Use default serialization.");
        }

        /// <summary>
        /// Loads the whole object first so FeatureType can be read wherever it sits among the
        /// members, then populates the chosen instance from a fresh reader over the same JObject.
        /// For {"FeatureType":"Waypoint","Name":"A"} this returns a
        /// PlannedRideFeatureWaypointProperties whose Name is "A".
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var item = JObject.Load(reader);

            PlannedRideFeatureProperties properties = null;

            // The JObject indexer matches the member name exactly, so the key must be spelled
            // "FeatureType" with that casing.
            var featureType = item["FeatureType"].Value<string>();

            if (featureType == PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString())
            {
                properties = new PlannedRideFeatureRouteProperties();
            }
            else if (featureType == PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString())
            {
                properties = new PlannedRideFeatureWaypointProperties();
            }
            else if (featureType == PlannedRideFeatureProperties.FeatureTypes.RouteSegment.ToString())
            {
                properties = new PlannedRideFeatureSegmentProperties();
            }
            else if (featureType == PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString())
            {
                // Viapoint has no dedicated subclass and is read into the base type, keeping only
                // Id, FeatureType and ExtensionData.
                properties = new PlannedRideFeatureProperties();
            }

            // Populate overwrites the FeatureType set by the subclass constructor with the string
            // read from JSON, and fills only members present in the object.
            serializer.Populate(item.CreateReader(), properties);

            return properties;
        }
    }

    /// <summary>
    /// Properties of a whole planned track; the constructor fixes FeatureType to "PlannedTrack" so
    /// new instances serialize with the discriminator the converter maps back to this class.
    /// </summary>
    public class PlannedRideFeatureRouteProperties : PlannedRideFeatureProperties
    {
        private double? _totalLengthInMeters;
        private double? _totalDurationInSeconds;
        private double? _minElevation;
        private double? _maxElevation;
        private double? _averageElevation;
        private string _vehiclePerformanceProfile;
        private List<string> _routingTrailTypes;

        public PlannedRideFeatureRouteProperties()
        {
            FeatureType = PlannedRideFeatureProperties.FeatureTypes.PlannedTrack.ToString();
        }

        public double? TotalLengthInMeters
        {
            get => _totalLengthInMeters;
            set
            {
                // Nullable.Equals treats two nulls as equal and compares set values with
                // double.Equals, so assigning 1200.0 over 1200.0, or null over null, raises no
                // event.
                if (Nullable.Equals(TotalLengthInMeters, value))
                {
                    return;
                }

                _totalLengthInMeters = value;
                OnPropertyChanged(nameof(TotalLengthInMeters));
            }
        }

        public double? TotalDurationInSeconds
        {
            get => _totalDurationInSeconds;
            set
            {
                if (Nullable.Equals(TotalDurationInSeconds, value))
                {
                    return;
                }

                _totalDurationInSeconds = value;
                OnPropertyChanged(nameof(TotalDurationInSeconds));
            }
        }

        public double? MinElevation
        {
            get => _minElevation;
            set
            {
                if (Nullable.Equals(MinElevation, value))
                {
                    return;
                }

                _minElevation = value;
                OnPropertyChanged(nameof(MinElevation));
            }
        }

        public double? MaxElevation
        {
            get => _maxElevation;
            set
            {
                if (Nullable.Equals(MaxElevation, value))
                {
                    return;
                }

                _maxElevation = value;
                OnPropertyChanged(nameof(MaxElevation));
            }
        }

        public double? AverageElevation
        {
            get => _averageElevation;
            set
            {
                if (Nullable.Equals(AverageElevation, value))
                {
                    return;
                }

                _averageElevation = value;
                OnPropertyChanged(nameof(AverageElevation));
            }
        }

        public string VehiclePerformanceProfile
        {
            get => _vehiclePerformanceProfile;
            set
            {
                if (String.Equals(_vehiclePerformanceProfile, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vehiclePerformanceProfile = value;
                OnPropertyChanged(nameof(VehiclePerformanceProfile));
            }
        }

        public List<string> RoutingTrailTypes
        {
            get => _routingTrailTypes;
            set
            {
                // List<string> does not override Equals, so this is a reference check: adding
                // items to the existing list raises nothing, and only assigning another list
                // instance does.
                if (Equals(RoutingTrailTypes, value))
                {
                    return;
                }

                _routingTrailTypes = value;
                OnPropertyChanged(nameof(RoutingTrailTypes));
            }
        }
    }

    /// <summary>
    /// Properties of one routed segment; the constructor sets FeatureType to "RouteSegment",
    /// matching the converter's branch for this class.
    /// </summary>
    public class PlannedRideFeatureSegmentProperties : PlannedRideFeatureProperties
    {
        private string _segmentType;
        private double? _lengthInMeters;
        private double? _durationInSeconds;
        private double? _minElevation;
        private double? _maxElevation;
        private double? _averageElevation;
        private bool _snapToTrail;
        private bool _snapToRides;

        public PlannedRideFeatureSegmentProperties()
        {
            FeatureType = PlannedRideFeatureProperties.FeatureTypes.RouteSegment.ToString();
        }

        public string SegmentType
        {
            get => _segmentType;
            set
            {
                if (String.Equals(_segmentType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _segmentType = value;
                OnPropertyChanged(nameof(SegmentType));
            }
        }

        public double? LengthInMeters
        {
            get => _lengthInMeters;
            set
            {
                if (Nullable.Equals(LengthInMeters, value))
                {
                    return;
                }

                _lengthInMeters = value;
                OnPropertyChanged(nameof(LengthInMeters));
            }
        }

        public double? DurationInSeconds
        {
            get => _durationInSeconds;
            set
            {
                if (Nullable.Equals(DurationInSeconds, value))
                {
                    return;
                }

                _durationInSeconds = value;
                OnPropertyChanged(nameof(DurationInSeconds));
            }
        }

        public double? MinElevation
        {
            get => _minElevation;
            set
            {
                if (Nullable.Equals(MinElevation, value))
                {
                    return;
                }

                _minElevation = value;
                OnPropertyChanged(nameof(MinElevation));
            }
        }

        public double? MaxElevation
        {
            get => _maxElevation;
            set
            {
                if (Nullable.Equals(MaxElevation, value))
                {
                    return;
                }

                _maxElevation = value;
                OnPropertyChanged(nameof(MaxElevation));
            }
        }

        public double? AverageElevation
        {
            get => _averageElevation;
            set
            {
                if (Nullable.Equals(AverageElevation, value))
                {
                    return;
                }

                _averageElevation = value;
                OnPropertyChanged(nameof(AverageElevation));
            }
        }

        /// <summary>
        /// Plain bool comparison; both snap flags stay false until set or populated from JSON.
        /// </summary>
        public bool SnapToTrail
        {
            get => _snapToTrail;
            set
            {
                if (_snapToTrail == value)
                {
                    return;
                }

                _snapToTrail = value;
                OnPropertyChanged(nameof(SnapToTrail));
            }
        }

        public bool SnapToRides
        {
            get => _snapToRides;
            set
            {
                if (_snapToRides == value)
                {
                    return;
                }

                _snapToRides = value;
                OnPropertyChanged(nameof(SnapToRides));
            }
        }
    }

    /// <summary>
    /// Waypoint properties; the constructor sets FeatureType to "Waypoint", matching the
    /// converter's branch for this class.
    /// </summary>
    public class PlannedRideFeatureWaypointProperties : PlannedRideFeatureProperties
    {
        public const string AdhocType = "adhocWaypoint";
        public const string ControlPointType = "generated";
        public const string DealerType = "dealer";
        public const string PointOfInterestType = "poi";
        public const string PublicWaypointType = "publicWaypoint";
        public const string WaypointType = "waypoint";
        private string _name;
        private string _originalId;
        private string _originalType;

        public PlannedRideFeatureWaypointProperties()
        {
            FeatureType = PlannedRideFeatureProperties.FeatureTypes.Waypoint.ToString();
        }

        public string Name
        {
            get => _name;
            set
            {
                if (String.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string OriginalId
        {
            get => _originalId;
            set
            {
                if (String.Equals(_originalId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _originalId = value;
                OnPropertyChanged(nameof(OriginalId));
            }
        }

        public string OriginalType
        {
            get => _originalType;
            set
            {
                if (String.Equals(_originalType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _originalType = value;
                OnPropertyChanged(nameof(OriginalType));
            }
        }

        /// <summary>
        /// Another overload rather than an override; base.Equals resolves to the base overload, so
        /// Id, FeatureType and ExtensionData must match before Name, OriginalType and OriginalId
        /// are compared through StringExtensions.Equals, stopping at the first difference.
        /// </summary>
        public bool Equals(PlannedRideFeatureWaypointProperties properties)
        {
            if (!base.Equals(properties))
            {
                return false;
            }

            if (!StringExtensions.Equals(Name, properties.Name))
            {
                return false;
            }

            if (!StringExtensions.Equals(OriginalType, properties.OriginalType))
            {
                return false;
            }

            if (!StringExtensions.Equals(OriginalId, properties.OriginalId))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Abstract, so the attached converter must supply a concrete subclass; Type carries the
    /// discriminator "Point" or "LineString".
    /// </summary>
    [JsonConverter(typeof(PlannedRideGeometryConverter))]
    public abstract class PlannedRideGeometry
    {
        public string Type { get; set; }

        /// <summary>
        /// Compares only Type, and subclasses add their coordinate checks on top; requires a
        /// non-null argument.
        /// </summary>
        public bool Equals(PlannedRideGeometry geometry)
        {
            return Type == geometry.Type;
        }
    }

    public class PlannedRideGeometryConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PlannedRideGeometry);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException("Use default serialization.");
        }

        /// <summary>
        /// Same approach as the properties converter: load the object, read "Type", create
        /// PlannedRidePointGeometry for "Point" or PlannedRideLineStringGeometry for "LineString",
        /// then populate it. A switch on a string matches ordinally, so casing must be exact.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var item = JObject.Load(reader);

            PlannedRideGeometry geometry = null;
            var type = item["Type"].Value<string>();
            switch (type)
            {
                case "Point":
                    geometry = new PlannedRidePointGeometry();
                    break;
                case "LineString":
                    geometry = new PlannedRideLineStringGeometry();
                    break;
            }

            serializer.Populate(item.CreateReader(), geometry);

            return geometry;
        }
    }

    /// <summary>
    /// A line held as an ordered coordinate list; the constructor sets Type to "LineString" so a
    /// serialized instance maps back to this class.
    /// </summary>
    public class PlannedRideLineStringGeometry : PlannedRideGeometry
    {
        public PlannedRideLineStringGeometry()
        {
            Type = "LineString";
        }

        public List<GeoCoordinate> Coordinates { get; set; }

        public bool Equals(PlannedRideLineStringGeometry geometry)
        {
            if (!base.Equals(geometry))
            {
                return false;
            }

            if (Coordinates == null && geometry.Coordinates == null)
            {
                return true;
            }

            if (Coordinates != null && geometry.Coordinates == null || Coordinates == null && geometry.Coordinates != null)
            {
                return false;
            }

            // Coordinates are compared pairwise in order with the default equality comparer for
            // GeoCoordinate, so a reversed line is not equal to the original.
            return Coordinates != null && geometry.Coordinates != null && Coordinates.SequenceEqual(geometry.Coordinates);
        }
    }

    public class PlannedRidePointGeometry : PlannedRideGeometry
    {
        public PlannedRidePointGeometry()
        {
            Type = "Point";
        }

        public GeoCoordinate Coordinate { get; set; }

        /// <summary>
        /// Type must match, then the single Coordinate is compared with its own Equals, which
        /// requires Coordinate to be set on this instance.
        /// </summary>
        public bool Equals(PlannedRidePointGeometry geometry)
        {
            if (!base.Equals(geometry))
            {
                return false;
            }

            return Coordinate.Equals(geometry.Coordinate);
        }
    }

    /// <summary>
    /// Display labels for a waypoint, all fixed at construction because the setters are private, so
    /// PropertyChanged can fire only inside the constructor, before any handler can subscribe.
    /// </summary>
    public class PlannedRideWaypointFeatureLabels : INotifyPropertyChanged
    {
        private Waypoint _waypoint;
        private string _featureName;
        private string _modelName;

        /// <summary>
        /// Every argument is optional. A missing waypoint becomes one with an empty Name, and a
        /// missing modelName becomes an empty string. FeatureName comes from properties.Name, or
        /// from ModelName when properties is null: with properties null and modelName "Trail",
        /// FeatureName becomes "Trail".
        /// </summary>
        public PlannedRideWaypointFeatureLabels(Waypoint waypoint = null, PlannedRideFeatureWaypointProperties properties = null, String modelName = null)
        {
            this.Waypoint = waypoint == null ? new Waypoint { Name = String.Empty } : waypoint;
            // ModelName is assigned before FeatureName because the next line can fall back to it.
            ModelName = modelName == null ? String.Empty : modelName;
            // When properties is given, its Name wins even if it is null, and ModelName is not
            // used.
            FeatureName = properties == null ? ModelName : properties.Name;
        }

        public Waypoint Waypoint
        {
            get => _waypoint;
            private set
            {
                if (Equals(_waypoint, value))
                {
                    return;
                }

                _waypoint = value;
                OnPropertyChanged(nameof(Waypoint));
            }
        }

        public String FeatureName
        {
            get => _featureName;
            private set
            {
                if (String.Equals(_featureName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _featureName = value;
                OnPropertyChanged(nameof(FeatureName));
            }
        }

        public String ModelName
        {
            get => _modelName;
            private set
            {
                if (String.Equals(_modelName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _modelName = value;
                OnPropertyChanged(nameof(ModelName));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// An ordered pair of point Ids used as a key; (A, B) and (B, A) are different keys.
    /// </summary>
    public class RouteSegmentKey : IEquatable<RouteSegmentKey>
    {
        public RouteSegmentKey(Guid item1, Guid item2)
        {
            PointAId = item1;
            PointBId = item2;
        }

        public Guid PointAId { get; }

        public Guid PointBId { get; }

        /// <summary>
        /// Equal only when both Ids match in the same positions; requires a non-null argument.
        /// Hash-based collections using the default comparer reach this method through IEquatable.
        /// </summary>
        public bool Equals(RouteSegmentKey other)
        {
            if (PointAId != other.PointAId)
            {
                return false;
            }

            if (PointBId != other.PointBId)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Summing the hashes is symmetric, so (A, B) and (B, A) share a hash code and are told
            // apart only by Equals; the addition wraps on overflow in the default unchecked
            // context.
            return this.PointAId.GetHashCode() + this.PointBId.GetHashCode();
        }
    }

    /// <summary>
    /// Both values are read-only and fixed at construction; nothing here checks their range.
    /// </summary>
    public class RouteSegmentMetaData
    {
        public RouteSegmentMetaData(int index, int occurrence)
        {
            this.Index = index;
            this.Occurrence = occurrence;
        }

        public int Index { get; }

        public int Occurrence { get; }
    }

    /// <summary>
    /// Holds the routing results for a segment preview; IsChanged and Guid belong to ModelBase.
    /// </summary>
    public class RouteSegmentPreview : ModelBase
    {
        private bool _hasError;
        private List<DalleVik.Portable.Models.V2.PlannedRides.RoutingResult> _routeSegments;

        public bool HasError
        {
            get => _hasError;
            set
            {
                if (_hasError == value)
                {
                    return;
                }

                _hasError = value;
                // IsChanged is set before the notification, so handlers already see the model as
                // changed; no setter here resets it.
                IsChanged = true;
                OnPropertyChanged(nameof(HasError));
            }
        }

        public List<DalleVik.Portable.Models.V2.PlannedRides.RoutingResult> RouteSegments
        {
            get => _routeSegments;
            set
            {
                // A reference check, as with RoutingTrailTypes: editing the current list in place
                // neither sets IsChanged nor raises a change.
                if (Equals(RouteSegments, value))
                {
                    return;
                }

                _routeSegments = value;
                IsChanged = true;
                OnPropertyChanged(nameof(RouteSegments));
            }
        }

        public RouteSegmentPreview()
        {
            // Each preview gets its own Guid when constructed.
            Guid = Guid.NewGuid();
        }
    }
}
