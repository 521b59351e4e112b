/*
 * JSON shapes for make data read with Newtonsoft. Make maps each field through its JsonProperty
 * name, MakeResponse holds a list of makes, and MakeResponseWrapper nests a list of such responses
 * under getMakesResult, so reaching a single make takes two list levels.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.NADA
{
    public class Make
    {
        [JsonProperty("make")]
        public string MakeName { get; set; }

        [JsonProperty("makeDisplayName")]
        public string MakeDisplayName { get; set; }

        [JsonProperty("makeID")]
        public string MakeID { get; set; }

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; }

        [JsonProperty("categoryID")]
        public string CategoryID { get; set; }

        [JsonProperty("brands")]
        public List<string> Brands { get; set; }

        [JsonProperty("isRensarenMake")]
        public bool IsRensarenMake { get; set; }

        #region Xamarin only

        /// <summary>
        /// String conversion yields the display name, so bound lists show it.
        /// </summary>
        public override string ToString()
        {
            return MakeDisplayName;
        }

        #endregion

    }

    public class MakeResponse
    {
        [JsonProperty("makes")]
        public List<Make> Makes { get; set; }

    }

    public class MakeResponseWrapper
    {
        [JsonProperty("getMakesResult")]
        public List<MakeResponse> Responses { get; set; }

    }

}
