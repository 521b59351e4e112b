/*
 * Describes a snow-depth reply for Newtonsoft.Json, where "response" is one object, not a list as
 * in observations, holding a "periods" array.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http;

namespace DalleVik.Portable.Models.Dto
{
    public class AerisApiSnowDepthDto
    {
        [JsonProperty("response")]
        public SnowDepthResponse Response { get; set; }

        [JsonObject("response")]
        public class SnowDepthResponse
        {
            [JsonProperty("periods")]
            public List<Period> Periods { get; set; }
        }

        [JsonObject("period")]
        public class Period
        {
            /// <summary>
            /// Depth in centimetres stays a string, so callers must parse it themselves.
            /// </summary>
            [JsonProperty("snowDepthCM")]
            public string SnowDepthInCm { get; set; }
        }
    }
}
