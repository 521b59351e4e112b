/*
 * Packs a ride recording and its logged positions into a GeoJSON-style Feature for the REST API,
 * and unpacks it again. The constructor walks the positions once. It writes each point as
 * [latitude, longitude] into Geometry, and puts its heading, accuracies and time into parallel
 * lists under Properties at the same index. ConvertToRideRecording reads those lists back by
 * index, tolerating short or null lists and either coordinate order. Recording-level fields travel
 * in Properties, with the event timestamps as name-and-time pairs and the app SKU as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Class to package up the different RideRecording objects into a format that is consumable by the REST API.
    /// </summary>
    public class RideRecordingDto
    {
        [JsonProperty("Type")]
        public const string GeoJsonType = "Feature";

        public RideRecordingDto()
        {
            Properties = new PropertiesType();
            Geometry = new LineString();
        }

        /// <summary>
        /// Index i in Coordinates, Headings, HorizontalAccuracies, VerticalAccuracies and DateTimes
        /// describes the same position, so each loop pass must append to every one of these lists.
        /// </summary>
        public RideRecordingDto(RideRecording rideRecording, List<PositionDetail> positionLogs) : this()
        {
            foreach (var position in positionLogs)
            {
                Geometry.Coordinates.Add(new List<double> { position.Latitude, position.Longitude });
                Properties.Headings.Add(position.Heading);
                Properties.HorizontalAccuracies.Add(position.HorzAccuracy);
                Properties.VerticalAccuracies.Add(position.VertAccuracy);
                Properties.DateTimes.Add(position.DateTime);
            }
            // An empty log still yields one placeholder point at 0, 0 stamped with the recording's
            // start time, so the geometry is never empty. Reading it back gives a single position
            // at 0, 0 and a GeoCoordinate there too.
            if (positionLogs.Count == 0)
            {
                Geometry.Coordinates.Add(new List<double> { 0, 0});
                Properties.Headings.Add(0.0);
                Properties.HorizontalAccuracies.Add(0.0);
                Properties.VerticalAccuracies.Add(0.0);
                Properties.DateTimes.Add(rideRecording.StartTime);
            }
            foreach (var timestamp in rideRecording.RideEventTimestamps)
            {
                Properties.RideEventTimestamps.Add(new RideRecordingDto.PropertiesType.RideEventTimestamp
                {
                    Event = timestamp.Item1,
                    Timestamp = timestamp.Item2
                });
            }
            Properties.Guid = rideRecording.Guid;
            Properties.Name = rideRecording.Name;
            Properties.Description = rideRecording.Description;
            Properties.VehicleGuid = rideRecording.VehicleGuid;
            // Length is stored in meters from ActiveLength and duration in seconds from
            // ActiveLengthTime, so a ride of 1 h 30 min gives 5400 seconds.
            Properties.TotalLengthMeters = (double)rideRecording.ActiveLength;
            Properties.TotalDurationSeconds = rideRecording.ActiveLengthTime.TotalSeconds;
            Properties.CreationDate = rideRecording.CreationDate;
            Properties.LastModifiedDate = rideRecording.LastModifiedDate;
            Properties.DeletionDate = rideRecording.DeletionDate;
            // The SKU goes out as its enum text so that ConvertToRideRecording can turn it back
            // into the enum with Enum.Parse.
            Properties.AppSku = rideRecording.AppSku.ToString();
            Properties.AppVersion = rideRecording.AppVersion;
        }

        [JsonProperty("geometry")]
        public LineString Geometry { get; set; }

        [JsonProperty("properties")]
        public PropertiesType Properties { get; set; }

        /// <summary>
        /// Builds a new RideRecording rather than updating an existing one. Positions are rebuilt
        /// first so the first of them can seed GeoCoordinate.
        /// </summary>
        public RideRecording ConvertToRideRecording()
        {
            // rebuild the position log details
            var positionLogDetails = new List<PositionDetail>();
            for (var i = 0; i < Geometry.Coordinates.Count; i++)
            {
                var position = new PositionDetail();
                // The axis order is decided per point: the first value is read as longitude when
                // it lies outside the latitude range, or when it is negative and the second value
                // could be a latitude. For example, [-97.7, 30.2] and [-85.6, 42.3] read as
                // longitude first, while [30.2, -97.7] and [-33.9, 151.2] are taken as written.
                // Every coordinate needs at least two entries or indexing throws.
                if (Math.Abs(Geometry.Coordinates[i][0]) > 90.0 || (Geometry.Coordinates[i][0] < 0.0 && Math.Abs(Geometry.Coordinates[i][1]) <= 90.0))
                {
                    position.Latitude = Geometry.Coordinates[i][1];
                    position.Longitude = Geometry.Coordinates[i][0];
                }
                else
                {
                    position.Latitude = Geometry.Coordinates[i][0];
                    position.Longitude = Geometry.Coordinates[i][1];
                }
                // A metadata list that is shorter than Coordinates, or null, leaves the later
                // points with null values instead of throwing. For example, three coordinates with
                // two headings give the third position a null Heading.
                position.Heading = IsProperty(Properties.Headings, i) ? Properties.Headings[i] : null;
                position.HorzAccuracy = IsProperty(Properties.HorizontalAccuracies, i) ? Properties.HorizontalAccuracies[i] : null;
                position.VertAccuracy = IsProperty(Properties.VerticalAccuracies, i) ? Properties.VerticalAccuracies[i] : null;
                position.DateTime = IsProperty(Properties.DateTimes, i) ? Properties.DateTimes[i] : null;
                positionLogDetails.Add(position);
            }
            var rideRecording = new RideRecording();
            foreach (var timestamp in Properties.RideEventTimestamps)
            {
                rideRecording.RideEventTimestamps.Add(
                    new Tuple<RideRecording.RideEvent, DateTime>(
                        timestamp.Event, 
                        timestamp.Timestamp));
            }
            rideRecording.Guid = Properties.Guid;
            rideRecording.Name = Properties.Name;
            rideRecording.Description = Properties.Description;
            rideRecording.VehicleGuid = Properties.VehicleGuid;
            rideRecording.TotalLengthMeters = Properties.TotalLengthMeters;
            rideRecording.CreationDate = Properties.CreationDate;
            rideRecording.LastModifiedDate = Properties.LastModifiedDate;
            rideRecording.DeletionDate = Properties.DeletionDate;
            // Enum.Parse accepts a member name or a numeric string. It throws when AppSku is null
            // or matches nothing, so a payload with an unknown SKU fails the whole conversion.
            rideRecording.AppSku = (AppSku)Enum.Parse(typeof(AppSku), Properties.AppSku);
            rideRecording.AppVersion = Properties.AppVersion;
            // GeoCoordinate stays unset when there are no coordinates. The writing constructor
            // never produces that case, but a received payload with an empty coordinates array
            // can.
            if (positionLogDetails.Count > 0)
            {
                rideRecording.GeoCoordinate = new GeoCoordinate(positionLogDetails[0].Latitude, positionLogDetails[0].Longitude);
            }
            rideRecording.PositionDetails = positionLogDetails;
            return rideRecording;
        }

        /// <summary>
        /// True only when the list exists and has an entry at index, so callers can index into it
        /// without their own range check.
        /// </summary>
        private bool IsProperty<T>(List<T> list, int index)
        {
            return (list != null) && (list.Count() > index);
        }

        public class LineString
        {
            [JsonProperty("Type")]
            public const string GeometryType = "LineString";

            public LineString()
            {
                Coordinates = new List<List<double>>();
            }

            /// <summary>
            /// With a private setter, Json.NET fills the list created in the constructor during
            /// deserialization instead of assigning a new one.
            /// </summary>
            [JsonProperty("coordinates")]
            public List<List<double>> Coordinates { get; private set; }
        }

        public class PropertiesType
        {
            /// <summary>
            /// Defaults AppSku and AppVersion to the running app, so a payload that lacks them is
            /// read with the current values. For example, version 2.1 with build 345 gives 2.1-345.
            /// The RideRecording constructor overwrites both.
            /// </summary>
            public PropertiesType()
            {
                RideEventTimestamps = new List<RideEventTimestamp>();
                Headings = new List<double?>();
                HorizontalAccuracies = new List<double?>();
                VerticalAccuracies = new List<double?>();
                DateTimes = new List<DateTime?>();
                AppSku = AppConfig.AppSku.ToString();
                AppVersion = AppConfig.Version + "-" + AppConfig.BuildNumber;
            }

            [JsonProperty("id")]
            public Guid Guid { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }

            [JsonProperty("vehicleGuid")]
            public Guid? VehicleGuid { get; set; }

            [JsonProperty("totalLengthMeters")]
            public double TotalLengthMeters { get; set; }

            [JsonProperty("totalDurationSeconds")]
            public double TotalDurationSeconds { get; set; }

            [JsonProperty("creationDate")]
            public DateTime? CreationDate { get; set; }

            [JsonProperty("lastModifiedDate")]
            public DateTime? LastModifiedDate { get; set; }

            [JsonProperty("deletionDate")]
            public DateTime? DeletionDate { get; set; }

            [JsonProperty("rideEventTimestamps")]
            public List<RideEventTimestamp> RideEventTimestamps { get; private set; }

            [JsonProperty("headings")]
            public List<double?> Headings { get; private set; }

            [JsonProperty("horizontalAccuracies")]
            public List<double?> HorizontalAccuracies { get; private set; }

            [JsonProperty("verticalAccuracies")]
            public List<double?> VerticalAccuracies { get; private set; }

            [JsonProperty("datetimes")]
            public List<DateTime?> DateTimes { get; private set; }

            [JsonProperty("appSku")]
            public string AppSku { get; set; }

            [JsonProperty("appVersion")]
            public string AppVersion { get; set; }

            public class RideEventTimestamp
            {
                /// <summary>
                /// StringEnumConverter writes the event as its name rather than its number, and
                /// reads it back from that name.
                /// </summary>
                [JsonProperty("event")]
                [JsonConverter(typeof(StringEnumConverter))]
                public RideRecording.RideEvent Event { get; set; }

                [JsonProperty("timestamp")]
                public DateTime Timestamp { get; set; }
            }
        }
    }
}
