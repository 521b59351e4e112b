/*
 * Describes the JSON shape of an observations reply for Newtonsoft.Json: a "response" array whose
 * items each wrap an "ob" object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http;

namespace DalleVik.Portable.Models.Dto
{
    public class AerisApiObservationsDto
    {
        [JsonProperty("response")]
        public List<ObservationResponse> Responses { get; set; }

        public class ObservationResponse
        {
            [JsonProperty("ob")]
            public Observation Observation { get; set; }
        }

        public class Observation
        {
            /// <summary>
            /// Nullable, so an absent or null tempF reads as null rather than zero; the key marks
            /// the value as Fahrenheit.
            /// </summary>
            [JsonProperty("tempF")]
            public int? Temperature { get; set; }

            [JsonProperty("weather")]
            public string Weather { get; set; }

            /// <summary>
            /// Sunrise and sunset stay raw ISO strings; nothing here parses them.
            /// </summary>
            [JsonProperty("sunriseISO")]
            public string Sunrise { get; set; }

            [JsonProperty("sunsetISO")]
            public string Sunset { get; set; }
        }
    }
}
