namespace DalleVik.Portable.Models.Dto.V1
{
    using System;
    using Extensions;
    using Newtonsoft.Json;
    using Splat;

    /// <summary>
    ///     TrailSystemDto
    /// </summary>
    public class TrailSystemDto : ModelBase, IEnableLogger
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrailSystemDto"/> class.
        /// </summary>
        public TrailSystemDto()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TrailSystemDto" /> class.
        /// </summary>
        /// <param name="lng">Longitude</param>
        /// <param name="lat">Latitude</param>
        public TrailSystemDto(double lng = 0, double lat = 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TrailSystemDto"/> class.
        /// </summary>
        /// <param name="type">The type of geoJSON object this is</param>
        /// <param name="geometry">The geometry of the trail system</param>
        /// <param name="properties">The details of this trail system</param>
        public TrailSystemDto(string type, TrailSystemGeometry geometry, TrailSystemProperties properties)
        {
            // Only these three members are assigned here, so Id stays Guid.Empty.
            this.Type = type;
            this.Geometry = geometry;
            this.Properties = properties;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the geometry.
        /// </summary>
        public TrailSystemGeometry Geometry { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        public TrailSystemProperties Properties { get; set; }

        /// <summary>
        /// Converts this to a normal trail system
        /// </summary>
        /// <returns>A trail system instance</returns>
        public TrailSystem ConvertToTrailSystem()
        {
            // Properties and Geometry must be non-null, and so must Properties.VehicleClasses and
            // Properties.Contacts, because each is dereferenced or enumerated with no check. Each
            // call builds a new TrailSystem, and this DTO is not modified.
            var trailSystem = new TrailSystem();
            trailSystem.Guid = this.Properties.Uuid;
            trailSystem.LastModifiedDate = this.Properties.LastModifiedDate;
            trailSystem.CreationDate = this.Properties.CreationDate;
            // Coordinates follow GeoJSON order, with longitude at index 0 and latitude at index 1,
            // so the indices here are read latitude first. An array shorter than two entries
            // throws IndexOutOfRangeException, and a null Geometry throws before any later field
            // is copied.
            trailSystem.GeoCoordinate = new GeoCoordinate(
                this.Geometry.Coordinates[1],
                this.Geometry.Coordinates[0]);
            trailSystem.Name = this.Properties.Name;
            trailSystem.Season = this.Properties.Season;

            // VehicleClasses
            foreach (var item in this.Properties.VehicleClasses)
            {
                TrailSystem.TrailSystemVehicleClass tryParsedValue;
                // The default Enum.TryParse overload is case-sensitive. Any entry that doesn't
                // match is dropped without being logged, so the result can hold fewer vehicle
                // classes than the source.
                var parsed = Enum.TryParse(item, out tryParsedValue);
                if (parsed)
                {
                    trailSystem.VehicleClasses.Add(tryParsedValue);
                }
            }

            trailSystem.CallsToAction.AddRange(this.Properties.CallToAction);
            trailSystem.Images.AddRange(this.Properties.Images);
            if (this.Properties.Description != null)
            {
                // Only the text before the first "<br>" is kept, and any <p> or </p> tags are
                // removed from it. For example, "<p>Open all year</p><br>Bring water" becomes
                // "Open all year". Without a "<br>", Split returns the whole string. Other HTML
                // tags are left in place.
                trailSystem.Description =
                    this.Properties.Description.Split(new[] { "<br>" }, StringSplitOptions.None)[0].Replace("<p>", string.Empty).Replace("</p>", string.Empty);
            }
            else
            {
                // A null description becomes an empty string, so this method never assigns null to
                // Description.
                trailSystem.Description = string.Empty;
            }

            // Contacts
            foreach (var item in this.Properties.Contacts)
            {
                // One contact is added per source entry, in source order. Null name, email or
                // phone values are copied as null.
                var contact = new ExternalContact();
                contact.EmailAddress = item.Email;
                contact.ContactName = item.Name;
                contact.Phone = item.Phone;
                trailSystem.Contacts.Add(contact);
            }

            // The TrailSystemTypeIndicator
            if (this.Properties.TrailSystemTypeIndicator.HasValue)
            {
                // When the source has no "trailSystemType", TypeIndicator keeps its TrailSystem
                // default.
                trailSystem.TypeIndicator = this.Properties.TrailSystemTypeIndicator.Value;
            }

            // The logo URL
            if (!string.IsNullOrWhiteSpace(this.Properties.Logo))
            {
                // Uri throws for a relative or malformed string. The catch keeps one bad logo from
                // failing the whole conversion, and Logo then stays unset.
                try
                {
                    trailSystem.Logo = new Uri(this.Properties.Logo);
                }
                catch (Exception)
                {
                    // Logged at debug level through Splat, with the raw string, and conversion
                    // continues without a logo.
                    this.Log().Debug("Unable to parse TrailSystemDto logo {0}", this.Properties.Logo);
                }
            }

            // The mileage and size values are copied without any unit conversion, and AreaSize is
            // stored as AreaAcres.
            trailSystem.TotalMiles = this.Properties.TotalMiles;
            trailSystem.AreaAcres = this.Properties.AreaSize;
            trailSystem.AccessibilityOverride = this.Properties.AccessibilityOverride;

            // The Main Address
            if (this.Properties.MainAddress != null)
            {
                // An Address object is only created when MainAddress is present, so Address can be
                // left unset. The source's Address field maps to Street.
                trailSystem.Address = new Address();
                trailSystem.Address.City = this.Properties.MainAddress.City;
                trailSystem.Address.Street = this.Properties.MainAddress.Address;
                trailSystem.Address.State = this.Properties.MainAddress.State;
                trailSystem.Address.PostalCode = this.Properties.MainAddress.PostalCode;
                trailSystem.Address.Country = this.Properties.MainAddress.Country;
                trailSystem.Address.County = this.Properties.MainAddress.County;
            }

            // AdmissionFeeExists
            if (this.Properties.AdmissionFee.HasValue)
            {
                // Only Y maps to true and N maps to false. When the fee is absent,
                // AdmissionFeeExists keeps whatever default TrailSystem gives it.
                trailSystem.AdmissionFeeExists = this.Properties.AdmissionFee.Value == TrailSystemAdmissionFee.Y;
            }

            // Data Source
            trailSystem.DataSource = this.Properties.DataSource;
            // Id, Type, Legend, BoundingBox and EventDate are not carried over to the returned
            // trail system.
            return trailSystem;
        }

        /// <summary>
        /// The trail system geometry
        /// </summary>
        public class TrailSystemGeometry
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TrailSystemGeometry"/> class.
            /// </summary>
            public TrailSystemGeometry()
            {
                // The default geometry is a two-element array at (0, 0), so ConvertToTrailSystem
                // can index it without bounds errors.
                this.Type = string.Empty;
                this.Coordinates = new double[2];
                this.Coordinates[0] = 0;
                this.Coordinates[1] = 0;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="TrailSystemGeometry"/> class.
            /// </summary>
            /// <param name="type">The type</param>
            /// <param name="latitude">The latitude</param>
            /// <param name="longitude">The longitude</param>
            public TrailSystemGeometry(string type, double latitude, double longitude)
            {
                // The parameters take latitude first, but storage is longitude first to match
                // GeoJSON. For example, (type, 45.5, -122.6) stores [-122.6, 45.5].
                this.Type = type;
                this.Coordinates = new double[2];
                this.Coordinates[0] = longitude;
                this.Coordinates[1] = latitude;
            }

            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            public string Type { get; set; }

            /// <summary>
            /// Gets or sets the coordinates.
            /// </summary>
            public double[] Coordinates { get; set; }
        }

        /// <summary>
        /// The trail system's properties
        /// </summary>
        public class TrailSystemProperties
        {
            /// <summary>
            /// Gets or sets the uuid.
            /// </summary>
            public Guid Uuid { get; set; }

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the season.
            /// </summary>
            public TrailSystem.TrailSystemSeason Season { get; set; }

            /// <summary>
            /// Gets or sets the last modified date.
            /// </summary>
            public DateTime LastModifiedDate { get; set; }

            /// <summary>
            /// Gets or sets the creation date.
            /// </summary>
            public DateTime CreationDate { get; set; }

            /// <summary>
            /// Gets or sets the vehicle classes.
            /// </summary>
            public string[] VehicleClasses { get; set; }

            /// <summary>
            /// Gets or sets the call to action.
            /// </summary>
            public TrailSystem.TrailSystemCallToAction[] CallToAction { get; set; }

            /// <summary>
            /// Gets or sets the images url.
            /// </summary>
            public TrailSystem.TrailSystemImage[] Images { get; set; }

            /// <summary>
            /// Gets or sets the description.
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// Gets or sets the contacts.
            /// </summary>
            public TrailSystemContacts[] Contacts { get; set; }

            /// <summary>
            /// Gets or sets the TrailSystemTypeIndicator field.
            /// </summary>
            [JsonProperty("trailSystemType")]
            public TrailSystem.TrailSystemType? TrailSystemTypeIndicator { get; set; }

            /// <summary>
            /// Gets or sets the logo.
            /// </summary>
            public string Logo { get; set; }

            /// <summary>
            /// Gets or sets the legend.
            /// </summary>
            public LegendItem[] Legend { get; set; }

            /// <summary>
            /// Gets or sets the distance field.
            /// </summary>
            public double? TotalMiles { get; set; }

            /// <summary>
            /// Gets or sets the size.
            /// </summary>
            public int? AreaSize { get; set; }

            /// <summary>
            /// Gets or sets the AccessibilityOverride field.
            /// </summary>
            public TrailSystem.TrailSystemAccessibility AccessibilityOverride { get; set; }

            /// <summary>
            /// Gets or sets the BoundingBox field.
            /// </summary>
            public LatLng[] BoundingBox { get; set; }

            /// <summary>
            /// Gets or sets the MainAddress field.
            /// </summary>
            public Location MainAddress { get; set; }

            /// <summary>
            /// Gets or sets the EventDate field.
            /// </summary>
            public DateTime? EventDate { get; set; }

            /// <summary>
            /// Gets or sets the AdmissionFee field.
            /// </summary>
            public TrailSystemAdmissionFee? AdmissionFee { get; set; }

            /// <summary>
            /// Gets or sets the DataSource field.
            /// </summary>
            public string DataSource { get; set; }

            /// <summary>
            /// The trail system difficulty class, a simple class that allow us to wrap params that belong together
            /// </summary>
            public class TrailSystemDifficulty
            {
                /// <summary>
                /// Gets or sets the easy.
                /// </summary>
                public string Easy { get; set; }

                /// <summary>
                /// Gets or sets the medium.
                /// </summary>
                public string Medium { get; set; }

                /// <summary>
                /// Gets or sets the hard.
                /// </summary>
                public string Hard { get; set; }
            }

            /// <summary>
            /// The TrailSystemDto's Legend field.
            /// </summary>
            public class LegendItem
            {
                /// <summary>
                /// Gets or sets the name.
                /// </summary>
                public string Name { get; set; }

                /// <summary>
                /// Gets or sets the value.
                /// </summary>
                public string Value { get; set; }
            }

            /// <summary>
            /// Trail System Contacts
            /// </summary>
            public class TrailSystemContacts
            {
                /// <summary>
                /// Gets or sets the name.
                /// </summary>
                public string Name { get; set; }

                /// <summary>
                /// Gets or sets the email.
                /// </summary>
                public string Email { get; set; }

                /// <summary>
                /// Gets or sets the phone.
                /// </summary>
                public string Phone { get; set; }
            }

            /// <summary>
            /// The trail system's address
            /// </summary>
            public class Location
            {
                /// <summary>
                /// Gets or sets the address.
                /// </summary>
                public string Address { get; set; }

                /// <summary>
                /// Gets or sets the city.
                /// </summary>
                public string City { get; set; }

                /// <summary>
                /// Gets or sets the state.
                /// </summary>
                public string State { get; set; }

                /// <summary>
                /// Gets or sets the postal code.
                /// </summary>
                [JsonProperty("postalCode")]
                public string PostalCode { get; set; }

                /// <summary>
                /// Gets or sets the county.
                /// </summary>
                public string County { get; set; }

                /// <summary>
                /// Gets or sets the country.
                /// </summary>
                public string Country { get; set; }
            }

            /// <summary>
            /// Internal latitude/longitude class
            /// </summary>
            public class LatLng
            {
                /// <summary>
                /// Gets or sets the lat.
                /// </summary>
                public double Lat { get; set; }

                /// <summary>
                /// Gets or sets the lng.
                /// </summary>
                public double Lng { get; set; }
            }
        }

        /// <summary>
        /// Admission Fee Enum
        /// </summary>
        public enum TrailSystemAdmissionFee
        {
            /// <summary>
            /// The yes enum
            /// </summary>
            Y,

            /// <summary>
            /// The no enum
            /// </summary>
            N
        }
    }
}
