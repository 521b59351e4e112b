/*
 * Sends GET requests through an HttpClient that is resolved from the app container on first use
 * and kept for the life of the instance. Both GetAsync and RequestHeaders resolve it lazily, so
 * headers set through RequestHeaders land on the same client that later sends the requests.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public class HttpServiceClient : IHttpServiceClient
    {
        private HttpClient httpClient;

        public async Task<HttpResponseMessage> GetAsync(System.Uri uri, CancellationToken cancellationToken)
        {
            GetHttpClient();
            return await httpClient.GetAsync(uri, cancellationToken);
        }

        public HttpRequestHeaders RequestHeaders
        {
            get
            {
                GetHttpClient();
                return httpClient.DefaultRequestHeaders;
            }

        }

        private void GetHttpClient()
        {
            if (httpClient == null)
            {
                httpClient = AppIoC.Resolve<HttpClient>();
            }
        }
    }
}
