using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using System;
using System.Globalization;
using System.Linq;

namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Location object that determines from where the current device receives its GPS location.
    /// </summary>
    public class LocationUpdateMessage
    {
        /// <summary>
        /// These keys must match the names ToJsonString writes. FromJson compares them
        /// case-sensitively after trimming.
        /// </summary>
        private const string KEYTIMESTAMP = "Timestamp";
        private const string KEYSOURCE = "Source";
        private const string KEYLATITUDE = "Latitude";
        private const string KEYLONGITUDE = "Longitude";
        private const string KEYHEADING = "Heading";
        private const string KEYSPEED = "Speed";
        private const string KEYERROR = "Error";

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationUpdateMessage"/> class.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="time">Time.</param>
        /// <param name="error">Positional error.</param>
        public LocationUpdateMessage(LocationSensor source, DateTime time, Distance error)
        {
            Source = source;
            Timestamp = time;
            Error = error;
        }

        /// <summary>
        /// Gets or sets the sensor that produced the location update.
        /// </summary>
        /// <value>The source.</value>
        public LocationSensor Source { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the position of the user, if available.
        /// </summary>
        /// <value>The position.</value>
        public Position Position { get; set; }

        /// <summary>
        /// Gets or sets the heading of the user, if available.
        /// </summary>
        /// <value>The heading.</value>
        public Angle? Heading { get; set; }

        /// <summary>
        /// Gets or sets the speed of the user, if available.
        /// </summary>
        /// <value>The speed.</value>
        public Speed? Speed { get; set; }

        /// <summary>
        /// Gets or sets the error value of the location calculation, in meters.
        /// </summary>
        /// <value>The error.</value>
        public Distance Error { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has position.
        /// </summary>
        /// <value><c>true</c> if this instance has position; otherwise, <c>false</c>.</value>
        public bool HasPosition
        {
            get
            {
                // A position within 0.01 m of (0,0) counts as no fix, so an origin placeholder is
                // treated the same as a null Position.
                return ((Position != null) && (Position.DistanceTo(new Position(0, 0)).Meters > .01));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has heading.
        /// </summary>
        /// <value><c>true</c> if this instance has heading; otherwise, <c>false</c>.</value>
        public bool HasHeading
        {
            get
            {
                return Heading != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get
            {
                // Valid with a real position, or with a heading and no Position object at all. A
                // heading paired with an origin Position is rejected.
                if (!(HasPosition || HasHeading))
                    return false;
                if (HasPosition)
                    return true;
                if (HasHeading && Position != null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Gets the geo coordinate.
        /// </summary>
        /// <value>The geo coordinate.</value>
        public GeoCoordinate? GeoCoordinate
        {
            get
            {
                // No coordinate is returned for a missing or origin position, so callers never
                // plot a point at (0,0).
                if (!HasPosition)
                    return null;
                return new GeoCoordinate(Position.Latitude, Position.Longitude);
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="DalleVik.Portable.Models.Messages.LocationUpdateMessage"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="DalleVik.Portable.Models.Messages.LocationUpdateMessage"/>.</returns>
        public override string ToString()
        {
            return $"[LocationUpdateMessage: Time={Timestamp:M/d/yy HH:mm:ss.f}, Source={Source}, Position={Position}, Heading={Heading}, Speed={Speed}, Error={Error}]";
        }

        /// <summary>
        /// Returns a short <see cref="System.String"/> that represents the current <see cref="DalleVik.Portable.Models.Messages.LocationUpdateMessage"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="DalleVik.Portable.Models.Messages.LocationUpdateMessage"/>.</returns>
        public string ToShortString()
        {
            // The offset is negative for past timestamps. A message 2.5 s older than
            // SyncTime.UtcNow prints "@-2.5s".
            var diff = Timestamp - SyncTime.UtcNow;
            // Shape is first letter of the source, "p" or "_", "h" or "_", age in seconds, then
            // error in whole meters.
            return Source.ToString().Substring(0, 1)
                 + (HasPosition ? "p" : "_")
                 + (HasHeading ? "h" : "_")
                 + "@" + diff.TotalSeconds.ToString("F1") + "s"
                 + ":" + Error.Meters.ToString("F0");
        }

        /// <summary>
        /// Returns a JSON-formatted <see cref="System.String"/> that represents the current <see cref="DalleVik.Portable.Models.Messages.LocationUpdateMessage"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="DalleVik.Portable.Models.Messages.LocationUpdateMessage"/>.</returns>
        public string ToJsonString()
        {
            // Every value is written as a quoted string. Each append first closes the previous
            // value's quote, so Timestamp must stay first and the closing quote and brace last.
            var json = "{ \"Timestamp\":\"" + Timestamp.ToString("u");
            json += "\", \"Source\":\"" + Enum.GetName(typeof(LocationSensor), Source);
            if (HasPosition)
            {
                json += "\", \"Latitude\":\""+(this?.Position.Latitude.ToString(CultureInfo.InvariantCulture) ?? "0");
                json += "\", \"Longitude\":\"" + (this?.Position.Longitude.ToString(CultureInfo.InvariantCulture) ?? "0");
            }
            if (HasHeading)
            {
                json += "\", \"Heading\":\"" + (this?.Heading.Value.Degrees.ToString(CultureInfo.InvariantCulture) ?? "0");
            }
            if (Speed != null)
            {
                json += "\", \"Speed\":\"" + (this?.Speed.Value.KilometersPerHour.ToString(CultureInfo.InvariantCulture) ?? "0");
            }
            // Error is always written, while position, heading and speed appear only when present.
            // FromJson treats a missing Error as 0 m.
            json += "\", \"Error\":\"" + Error.Meters.ToString(CultureInfo.InvariantCulture);
            json += "\" }";
            return json;
        }

        /// <summary>
        /// Converts a JSON formatted <see cref="System.String"/> to an instance of <see cref="!:DalleVik.Portable.Models.Messages.LocationUpdateMessage"/>.  Not all fields are present in the JSON format, so return value accounts for that case.
        /// </summary>
        /// <returns>A <see cref="DalleVik.Portable.Models.Messages.LocationUpdateMessage"/>.</returns>
        /// <param name="json">A JSON <see cref="System.String"/> produced by <see cref="!:LocationUpdateMessage.ToJsonString"/></param>
        public static LocationUpdateMessage FromJson(string json)
        {
            // Null or empty input yields null rather than an empty message.
            if (string.IsNullOrEmpty(json))
                return null;
            try
            {
                var timestamp = DateTime.MinValue;
                var source = LocationSensor.None;
                double lat = 0;
                bool haslat = false;
                double lon = 0;
                bool haslon = false;
                float heading = 0;
                bool hasheading = false;
                float speed = 0;
                bool hasspeed = false;
                double error = 0;
                // Braces and quotes are stripped and entries split on commas, so no value may
                // contain a comma, brace or quote.
                foreach (var entry in json
                    .Replace("{", string.Empty).Replace("}", string.Empty)
                    .Replace("\"", string.Empty).Split(',').ToList())
                {
                    var tokens = entry.Split(':');
                    if (tokens[0].Trim().Equals(KEYTIMESTAMP))
                    {
                        var txt = tokens[1];
                        // The "u" timestamp contains colons, so every token after the key is
                        // rejoined with ':'. "12:30:05Z" arrives as three tokens.
                        if (tokens.Length > 2)
                        {
                            for (int i = 2; i < tokens.Length; i++)
                            {
                                txt += ":" + tokens[i];
                            }
                        }
                        // AdjustToUniversal keeps the result in UTC instead of converting the
                        // trailing Z to local time.
                        timestamp = DateTime.Parse(
                            txt.Trim(),
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.AdjustToUniversal);
                    }
                    else if (tokens[0].Trim().Equals(KEYSOURCE))
                    {
                        // A failed parse sets source to the enum's zero value, not the None
                        // default assigned above.
                        Enum.TryParse(tokens[1].Trim(), out source);
                    }
                    else if (tokens[0].Trim().Equals(KEYLATITUDE))
                    {
                        lat = double.Parse(tokens[1].Trim(), CultureInfo.InvariantCulture);
                        haslat = true;
                    }
                    else if (tokens[0].Trim().Equals(KEYLONGITUDE))
                    {
                        lon = double.Parse(tokens[1].Trim(), CultureInfo.InvariantCulture);
                        haslon = true;
                    }
                    else if (tokens[0].Trim().Equals(KEYHEADING))
                    {
                        heading = float.Parse(tokens[1].Trim(), CultureInfo.InvariantCulture);
                        hasheading = true;
                    }
                    else if (tokens[0].Trim().Equals(KEYSPEED))
                    {
                        speed = float.Parse(tokens[1].Trim(), CultureInfo.InvariantCulture);
                        hasspeed = true;
                    }
                    else if (tokens[0].Trim().Equals(KEYERROR))
                    {
                        error = double.Parse(tokens[1].Trim(), CultureInfo.InvariantCulture);
                    }
                }
                var accuracy = Distance.InMeters(error);
                var locmsg = new LocationUpdateMessage(source, timestamp, accuracy);
                // A position is built only when both latitude and longitude were read. Either
                // alone is dropped.
                if (haslat && haslon)
                    locmsg.Position = new Position(lat, lon);
                if (hasheading)
                    locmsg.Heading = Angle.InDegrees(heading);
                // Speed is read back as km/h, the unit ToJsonString writes.
                if (hasspeed)
                    locmsg.Speed = new Speed { KilometersPerHour = speed };
                return locmsg;
            }
            catch (Exception)
            {
                // Any malformed number or timestamp ends up here and yields null. It breaks into
                // the debugger only when one is attached.
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                return null;
            }
        }
    }
}
