using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DalleVik.Portable
{
    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Reads the body as JSON; an empty body gives default(T).
        /// </summary>
        public static async Task<T> DeserializeResponse<T>(this HttpResponseMessage response)
        {
            var json = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
