/*
 * GeoJSON LineString geometry whose coordinates are a list of positions, each a list of doubles.
 * The constructor gives an empty list for when JSON omits it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchLineGeometry : SearchGeometry
    {
        public SearchLineGeometry()
        {
            Type = "LineString";
            Coordinates = new List<List<double>>();
        }

        [JsonProperty("coordinates")]
        public List<List<double>> Coordinates { get; set; }
    }
}
