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

        /// <summary>
        /// A 400 answer is the server's content filter refusing the text: it throws ContentRejectedException with the reason sent.
        /// </summary>
        public static async Task EnsureContentNotFiltered(HttpResponseMessage response, Models.ContentFilterType contentFilterType)
        {
            if (response.StatusCode != System.Net.HttpStatusCode.BadRequest)
                return;
            Models.ContentRejectedReason rejected = null;
            try { rejected = await response.DeserializeResponse<Models.ContentRejectedReason>().ConfigureAwait(false); } catch (JsonException) { }
            throw new Exceptions.ContentRejectedException(rejected?.Reason ?? Models.ContentRejectedReasonType.Unknown, contentFilterType);
        }
    }
}
