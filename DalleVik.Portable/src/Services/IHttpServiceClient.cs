/*
 * Minimal HTTP contract: shared request headers plus a GET by Uri that takes a cancellation token.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IHttpServiceClient
    {
        HttpRequestHeaders RequestHeaders { get; }

        Task<HttpResponseMessage> GetAsync(System.Uri uri, CancellationToken cancellationToken);
    }
}
