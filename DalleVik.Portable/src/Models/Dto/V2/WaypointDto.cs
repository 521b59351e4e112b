namespace DalleVik.Portable.Models.Dto.V2
{
    using System;
    using Splat;
    using Newtonsoft.Json;

    /// <summary>
    /// Waypoint dto.
    /// </summary>
    public class WaypointDto : IEnableLogger
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DalleVik.Portable.Models.Dto.V2.WaypointDto"/> class.
        /// </summary>
        public WaypointDto()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaypointDto"/> class.
        /// </summary>
        /// <param name="waypoint">Waypoint.</param>
        public WaypointDto(Waypoint waypoint)
        {
            // A null waypoint yields a DTO with every property at its default, including a null
            // Loc and a null Type, instead of throwing.
            if (waypoint != null)
            {
                // A missing image URL stays null here. ConvertToWaypoint skips empty or badly
                // formed strings.
                if (waypoint.ImageUrl != null)
                {
                    ImageUrl = waypoint.ImageUrl.ToString();
                }

                // Loc is created before the coordinate is read. If that read fails, Loc stays
                // non-null with lat 0 and lon 0. ConvertToWaypoint then builds a coordinate at 0,
                // 0 and logs no missing location.
                Loc = new LocDto();

                // A failed coordinate read is logged and swallowed, so the fields below are still
                // copied.
                try
                {
                    // If Latitude is read and Longitude then throws, Lat keeps its value and Lon
                    // stays 0.
                    Loc.Lat = waypoint.GeoCoordinate.Latitude;
                    Loc.Lon = waypoint.GeoCoordinate.Longitude;
                }
                catch (Exception ex)
                {
                    this.Log().Warn("No geocoordinate available for waypoint.", ex);
                }

                Guid = waypoint.Guid;
                Apptype = waypoint.AppType;
                CreationDate = waypoint.CreationDate;
                DeletionDate = waypoint.DeletionDate;
                Description = waypoint.Description;
                LastModifiedDate = waypoint.LastModifiedDate;
                Name = waypoint.Name;
                // The boolean maps onto a two-state enum for the JSON.
                PublicStatus = waypoint.IsPublic ? PublicStatus.Public : PublicStatus.Private;
                // A route id is never set from a waypoint, so a waypoint passed through this DTO
                // and back ends with a null RouteId.
                Routeid = null;
                UserId = waypoint.UserId;
                // Only null is replaced by "2". An empty Type string passes through unchanged.
                Type = waypoint.Type ?? "2";
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the uuid.
        /// </summary>
        /// <value>
        /// The uuid.
        /// </value>
        [JsonProperty("id")]
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the apptype.
        /// </summary>
        /// <value>
        /// The apptype.
        /// </value>
        [JsonProperty("apptype")]
        public AppSku Apptype { get; set; }

        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>
        /// The create date.
        /// </value>
        [JsonProperty("createdate")]
        public DateTime? CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the last modified date.
        /// </summary>
        /// <value>
        /// The last modified date.
        /// </value>
        [JsonProperty("updatedate")]
        public DateTime? LastModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the deletion date.
        /// </summary>
        /// <value>
        /// The deletion date.
        /// </value>
        [JsonProperty("deletiondate")]
        public DateTime? DeletionDate { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        /// <value>
        /// The image URL.
        /// </value>
        [JsonProperty("imageurl")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the public status.
        /// </summary>
        /// <value>
        /// The public status.
        /// </value>
        [JsonProperty("publicstatus")]
        public PublicStatus PublicStatus { get; set; }

        /// <summary>
        /// Gets or sets the loc.
        /// </summary>
        /// <value>
        /// The loc.
        /// </value>
        [JsonProperty("loc")]
        public LocDto Loc { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the routeid.
        /// </summary>
        /// <value>
        /// The routeid.
        /// </value>
        [JsonProperty("routeid")]
        public string Routeid { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        /// <value>
        /// The user id.
        /// </value>
        [JsonProperty("userid")]
        public string UserId { get; set; }


        #endregion

        #region Methods

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents the current <see cref="DalleVik.Portable.Models.Dto.V2.WaypointDto" />.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents the current <see cref="DalleVik.Portable.Models.Dto.V2.WaypointDto" />.
        /// </returns>
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Converts to waypoint.
        /// </summary>
        /// <returns>The to waypoint.</returns>
        public Waypoint ConvertToWaypoint()
        {
            // Members of Waypoint with no DTO counterpart keep the defaults of a new instance.
            Waypoint waypoint = new Waypoint();

            if (Loc != null)
            {
                waypoint.GeoCoordinate = new GeoCoordinate(Loc.Lat, Loc.Lon);
            }
            else
            {
                // A null Name is formatted as an empty string, so the warning is still written.
                this.Log().Warn(String.Format("{0} waypoint has no geographic location.", Name));
            }

            // An empty or badly formed URL leaves ImageUrl unset on the waypoint.
            if (!String.IsNullOrEmpty(ImageUrl) && Uri.IsWellFormedUriString(ImageUrl, UriKind.RelativeOrAbsolute))
            {
                waypoint.ImageUrl = new Uri(ImageUrl, UriKind.RelativeOrAbsolute);
            }

            waypoint.Guid = Guid;
            waypoint.AppType = Apptype;
            waypoint.CreationDate = CreationDate;
            waypoint.DeletionDate = DeletionDate;
            waypoint.Description = Description;
            waypoint.LastModifiedDate = LastModifiedDate;
            waypoint.Name = Name;
            waypoint.RouteId = Routeid;
            waypoint.Type = Type;
            waypoint.UserId = UserId;
            // Any value other than Public, including the enum default, makes the waypoint private.
            waypoint.IsPublic = PublicStatus == PublicStatus.Public ? true : false;

            return waypoint;
        }

        #endregion

        /// <summary>
        /// Lat lon dto.
        /// </summary>
        public class LocDto
        {

            /// <summary>
            /// Initializes a new instance of the <see cref="DalleVik.Portable.Models.Dto.V2.WaypointDto.LocDto"/> class.
            /// </summary>
            public LocDto()
            {
            }

            /// <summary>
            /// Gets or sets the lat.
            /// </summary>
            /// <value>
            /// The lat.
            /// </value>
            [JsonProperty("lat")]
            public double Lat { get; set; }

            /// <summary>
            /// Gets or sets the lon.
            /// </summary>
            /// <value>
            /// The lon.
            /// </value>
            [JsonProperty("lon")]
            public double Lon { get; set; }
        }
    }
}
