/*
 * Retrieve response giving a result type, read into SearchTypeEnum, and its list of features.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchRetrieveResponseDto
    {
        public SearchRetrieveResponseDto()
        {
        }

        [JsonProperty("type")]
        public SearchTypeEnum Type { get; set; }

        [JsonProperty("features")]
        public List<FeatureDto> Features { get; set; }
    }
}
