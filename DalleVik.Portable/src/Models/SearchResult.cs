/*
 * A plain search hit with its type, text, name, address, coordinate, id, optional distance and
 * icon data. The three-argument constructor sets only Type, Content and Coordinate, so Id stays
 * Guid.Empty.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.Units;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class SearchResult
    {
        public SearchResult() { }

        public SearchResult(SearchTypeEnum resultType, string content, GeoCoordinate coordinates)
        {
            Type = resultType;
            Content = content;
            Coordinate = coordinates;
        }

        public string SessionId { get; set; }
        public SearchTypeEnum Type { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public Address Address { get; set; }
        public GeoCoordinate Coordinate { get; set; }
        public Guid Id { get; set; }

        public Distance? DistanceFromMe { get; set; }

        /// <summary>
        /// Left out of JSON, so a result read back from JSON has Entity null.
        /// </summary>
        [JsonIgnore]
        public ISearchProperties Entity { get; set; }

        public string ImageIconSource { get; set; }

        public KeyValuePair<SearchTypeEnum, string> Icons { get; set; }
    }
}
