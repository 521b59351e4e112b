/*
 * HTTP helper contract with one method per verb, each returning the raw HttpResponseMessage for
 * the caller to inspect. Every method accepts an optional CancellationTokenSource and a nullable
 * allowAsAnonymousOverride, whose default is null and not false.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Services
{
    public interface IServiceClientBase
    {
        /// <summary>
        /// GET takes its query parameters as a QueryStringCollection, while the other verbs take a
        /// dto object.
        /// </summary>
        Task<HttpResponseMessage> MakeGetRequest(string controller, CancellationTokenSource tokenSource = null, QueryStringCollection query = null, bool? allowAsAnonymousOverride = default);
        Task<HttpResponseMessage> MakePostRequest(string controllerQuery, object dto, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default);
        Task<HttpResponseMessage> MakePutRequest(string controllerQuery, object dto, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default);
        Task<HttpResponseMessage> MakePatchRequest(string controllerQuery, object dto, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default);
        Task<HttpResponseMessage> MakeDeleteRequest(string controllerQuery, object dto = null, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default);
        /// <summary>
        /// Defaults to ensureSuccess true and a timeout of 45000 ms, which is 45 seconds.
        /// </summary>
        Task<HttpResponseMessage> MakeV2ImageRequest(string controllerAndQuery, byte[] imageArray, object model, string imageName, bool ensureSuccess = true, int timeoutMilliseconds = 45000, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default);
    }
}
