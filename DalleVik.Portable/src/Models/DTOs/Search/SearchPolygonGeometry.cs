/*
 * GeoJSON Polygon geometry. Unlike the other geometries, its Type is set only when the JSON is
 * read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchPolygonGeometry : SearchGeometry
    {

        [JsonProperty("coordinates")]
        public IEnumerable<IEnumerable<double[]>> Coordinates { get; set; }
    }
}
