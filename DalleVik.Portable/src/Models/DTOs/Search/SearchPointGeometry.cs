/*
 * GeoJSON Point geometry with coordinates in longitude, latitude order.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchPointGeometry : SearchGeometry
    {
        public SearchPointGeometry()
        {
            Type = "Point";
        }

        [JsonProperty("coordinates")]
        public List<double> Coordinates { get; set; }

        /// <summary>
        /// Reading Longitude needs one coordinate and Latitude needs two; [-122.33, 47.61] gives
        /// latitude 47.61.
        /// </summary>
        public double Longitude => Coordinates[0];
        public double Latitude => Coordinates[1];

        public bool Equals(SearchPointGeometry geometry)
        {
            if (!base.Equals(geometry))
            {
                return false;
            }

            // Coordinates are compared element by element, in order.
            return geometry.Coordinates != null && Coordinates.SequenceEqual(geometry.Coordinates);
        }
    }
}
