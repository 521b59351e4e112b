namespace DalleVik.Portable.Models.DTOs.Search
{
    using Newtonsoft.Json;

    /// <summary>
    /// Lat lon dto.
    /// </summary>
    public class LatLonDto
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DalleVik.Portable.Models.DTOs.Search.LatLonDto"/> class.
        /// </summary>
        public LatLonDto()
        {
        }

        /// <summary>
        /// Gets or sets the lat.
        /// </summary>
        /// <value>The lat.</value>
        [JsonProperty("lat")]
        public double? Lat { get; set; }

        /// <summary>
        /// Gets or sets the lon.
        /// </summary>
        /// <value>The lon.</value>
        [JsonProperty("lon")]
        public double? Lon { get; set; }
    }
}
