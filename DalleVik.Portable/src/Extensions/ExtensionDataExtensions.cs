using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Extensions
{
    public static class ExtensionDataExtensions
    {
        /// <summary>
        /// The values as JSON extension data, leaving out the null ones when asked.
        /// </summary>
        public static IDictionary<string, JToken> ToExtensionDataDictionary(this IDictionary<string, object> data, bool skipNullValues)
        {
            return data?.Where(p => p.Value != null || !skipNullValues)
                .ToDictionary(p => p.Key, p => p.Value == null ? JValue.CreateNull() : JToken.FromObject(p.Value));
        }
    }
}
