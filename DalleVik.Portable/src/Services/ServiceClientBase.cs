/*
 * Builds and sends the JSON REST requests that the service clients share. Each public Make*Request
 * call goes through Send. Send asks CreateHttpRequestMessage for a request with the common headers
 * and an optional JSON body, then passes it to SendAsync, which logs it and sends it on the
 * instance's HttpClient. The image upload builds its request the same way, but swaps the body for
 * multipart content and adds a timeout. Whether a bearer token is attached is decided per call: an
 * explicit override wins, otherwise the AllowAsAnonymous property decides. The token comes from
 * the auth state service when one was given, otherwise from the stored user.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Storage;
using Newtonsoft.Json;
using Splat;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Base of the REST clients. A request goes to BaseUri + the controller path, carries the SKU, client id and language
    /// headers and, unless the client allows anonymous calls, the signed-in user's bearer token; a body is sent as JSON.
    /// </summary>
    public abstract partial class ServiceClientBase : IServiceClientBase, IEnableLogger
    {
        public const string SkuHeader = "Ext-Sku";
        public const string ClientIdHeader = "Ext-Client-Id";

        /// <summary>
        /// Used by every instance constructed with a null HttpClient, so those clients share one
        /// connection pool.
        /// </summary>
        static readonly HttpClient SharedHttpClient = new HttpClient();

        /// <summary>
        /// Set only by the repository-based constructor; GetAuthorization reads it when no auth
        /// service was given.
        /// </summary>
        readonly UserRepository userRepository;

        protected ServiceClientBase(HttpClient httpClient, IAuthStateService authService)
        {
            HttpClient = httpClient ?? SharedHttpClient;
            AuthService = authService;
        }

        protected HttpClient HttpClient { get; }

        protected IAuthStateService AuthService { get; }

        /// <summary>
        /// The API this client talks to; the trail API unless a client says otherwise.
        /// </summary>
        protected virtual Uri BaseUri => new Uri(AppConfig.TrailApiBaseUrl);

        /// <summary>
        /// The default for every request; a non-null allowAsAnonymousOverride on a call takes
        /// precedence, and true leaves the Authorization header off.
        /// </summary>
        protected virtual bool AllowAsAnonymous { get; set; }

        public Task<HttpResponseMessage> MakeGetRequest(string controller, CancellationTokenSource tokenSource = null, QueryStringCollection queryString = null, bool? allowAsAnonymousOverride = default)
            => Send(HttpMethod.Get, FormatQueryString(controller, queryString), null, tokenSource, allowAsAnonymousOverride);

        public Task<HttpResponseMessage> MakePostRequest(string controllerQuery, object dto = null, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default)
            => Send(HttpMethod.Post, controllerQuery, dto, tokenSource, allowAsAnonymousOverride);

        public Task<HttpResponseMessage> MakePutRequest(string controllerQuery, object dto = null, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default)
            => Send(HttpMethod.Put, controllerQuery, dto, tokenSource, allowAsAnonymousOverride);

        public Task<HttpResponseMessage> MakePatchRequest(string controllerQuery, object dto, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default)
            => Send(new HttpMethod("PATCH"), controllerQuery, dto, tokenSource, allowAsAnonymousOverride);

        public Task<HttpResponseMessage> MakeDeleteRequest(string controllerQuery, object dto = null, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default)
            => Send(HttpMethod.Delete, controllerQuery, dto, tokenSource, allowAsAnonymousOverride);

        /// <summary>
        /// The older clients' form: any method, the body optional; uiEnabled marks calls made for the screen.
        /// </summary>
        public Task<HttpResponseMessage> MakeV2Request(string controllerQuery, HttpMethod method, CancellationTokenSource tokenSource = null, object dto = null, bool uiEnabled = false)
            => Send(method, controllerQuery, dto, tokenSource, null);

        /// <summary>
        /// Sends the image as multipart form data: the bytes under "image" (file name imageName) and the model as JSON under "model".
        /// </summary>
        public async Task<HttpResponseMessage> MakeV2ImageRequest(string controllerAndQuery, byte[] imageArray, object model, string imageName, bool ensureSuccess = true, int timeoutMilliseconds = 45000, CancellationTokenSource tokenSource = null, bool? allowAsAnonymousOverride = default)
        {
            // The anonymous decision mirrors Send; no dto is passed here, because the multipart
            // body set below is the only content.
            var request = await CreateHttpRequestMessage(HttpMethod.Post, controllerAndQuery, allowAsAnonymousOverride ?? AllowAsAnonymous).ConfigureAwait(false);
            var image = new ByteArrayContent(imageArray);
            image.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            request.Content = new MultipartFormDataContent
            {
                { image, "image", imageName },
                { new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json"), "model" }
            };
            // When the caller supplies a source, the timeout is armed on that source too, so it
            // also cancels anything else observing it; with the default 45000 ms the upload is
            // cancelled after 45 seconds.
            var source = tokenSource ?? new CancellationTokenSource();
            source.CancelAfter(timeoutMilliseconds);
            var response = await SendAsync(request, source.Token).ConfigureAwait(false);
            if (ensureSuccess)
                response.EnsureSuccessStatusCode();
            return response;
        }

        /// <summary>
        /// A request to BaseUri + controllerQuery (a leading '/' stays under the API's base path) with the common headers, and the bearer token when the call is not anonymous.
        /// </summary>
        protected async Task<HttpRequestMessage> CreateHttpRequestMessage(HttpMethod method, string controllerQuery, bool allowAsAnonymous, object dto = null)
        {
            // Relative URI resolution replaces the base's whole path when the relative part starts
            // with '/', which is why the slash is trimmed: with a base ending in /api/,
            // '/v1/waypoints' resolves to /api/v1/waypoints.
            var request = new HttpRequestMessage(method, new Uri(BaseUri, controllerQuery.TrimStart('/')));
            request.Headers.Add(SkuHeader, AppConfig.AppSku.ToString());
            request.Headers.Add(ClientIdHeader, AppConfig.ExternalLogClientId);
            // The language header is skipped when no culture is known or its name is empty, as
            // with the invariant culture.
            if (!string.IsNullOrEmpty(AppConfig.DeviceCultureInfo?.Name))
                request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(AppConfig.DeviceCultureInfo.Name));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // GetAuthorization can return null when no user is signed in; the request then goes
            // out without an Authorization header instead of failing here.
            if (!allowAsAnonymous)
                request.Headers.Authorization = await GetAuthorization().ConfigureAwait(false);
            if (dto != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, "application/json");
            return request;
        }

        protected Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default)
        {
            this.Log().Debug("{0} {1}", request.Method, request.RequestUri);
            return HttpClient.SendAsync(request, cancellationToken);
        }

        public static QueryStringCollection CreateQueryString(DateTime? receivedAfter = null, bool includeDeleted = false)
        {
            var query = new QueryStringCollection();
            // The time is converted to UTC (an Unspecified kind is treated as local) and written
            // in the round-trip "o" format, ending in Z.
            if (receivedAfter.HasValue)
                query["receivedAfter"] = receivedAfter.Value.ToUniversalTime().ToString("o");
            if (includeDeleted)
                query["includeDeleted"] = "true";
            return query;
        }

        protected static string FormatQueryString(string route, QueryStringCollection query)
        {
            // A null or empty collection returns the route unchanged; otherwise the collection's
            // string form is appended after '&' if the route already has a '?', else after '?', so
            // "v1/waypoints?x=1" gets '&'.
            return query == null || query.Count == 0 ? route : route + (route.Contains("?") ? "&" : "?") + query;
        }

        protected bool HasContent(HttpResponseMessage response)
        {
            // False for 204, missing content or a declared length of zero; an unknown length
            // (null, as with chunked responses) counts as content.
            return response.StatusCode != HttpStatusCode.NoContent && response.Content != null && response.Content.Headers.ContentLength != 0;
        }

        async Task<HttpResponseMessage> Send(HttpMethod method, string controllerQuery, object dto, CancellationTokenSource tokenSource, bool? allowAsAnonymousOverride)
        {
            var request = await CreateHttpRequestMessage(method, controllerQuery, allowAsAnonymousOverride ?? AllowAsAnonymous, dto).ConfigureAwait(false);
            // Without a token source the call can't be cancelled and relies only on the
            // HttpClient's own timeout.
            return await SendAsync(request, tokenSource?.Token ?? CancellationToken.None).ConfigureAwait(false);
        }

        async Task<AuthenticationHeaderValue> GetAuthorization()
        {
            // When an auth service exists, it alone decides: no current user yields null, and the
            // stored user is not consulted.
            if (AuthService != null)
                return AuthService.CurrentAuthenticatedUser?.GetAuthorizationHeaderValue();

            // Falls back to the stored user's access token; a missing repository, user or token
            // yields no header.
            var token = userRepository == null ? null : (await userRepository.Get().ConfigureAwait(false))?.AccessToken;
            return string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
        }
    }
}
