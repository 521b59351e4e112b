/*
 * Checks what ServiceClientBase puts on the wire, using a handler that records the last request
 * and returns a canned reply. ReminderClient adds one GET route and one POST route, and AuthStates
 * holds a signed-in state in memory. The single test checks the URL, query, headers, token and
 * JSON body, then repeats the GET after sign-out.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Xunit;

namespace DalleVik.Tests.Portable.Start
{
    public class ServiceClientBaseTests
    {
        sealed class Recorder : HttpMessageHandler
        {
            public HttpRequestMessage Request;
            public string Body;
            /// <summary>
            /// Every request gets this JSON array with status 200.
            /// </summary>
            public string Answer = "[{\"Id\":\"r1\"}]";

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Request = request;
                // The body is read to text here so the test can compare the JSON after the call
                // returns.
                Body = request.Content == null ? null : await request.Content.ReadAsStringAsync();
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(Answer) };
            }
        }

        /// <summary>
        /// A client of the trail API in the shape of the app's clients: one list route under the base path.
        /// </summary>
        sealed class ReminderClient : ServiceClientBase
        {
            public ReminderClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
            {
            }

            public async Task<string> Get(DateTime? receivedAfter)
            {
                // The test shows that the date and true become receivedAfter and
                // includeDeleted=true, and that a null date drops receivedAfter.
                using (var response = await MakeGetRequest("/maintenance-reminder", queryString: CreateQueryString(receivedAfter, true)))
                    return HasContent(response) ? await response.Content.ReadAsStringAsync() : null;
            }

            /// <summary>
            /// This route has no leading slash, unlike Get, yet both land under /trail/.
            /// </summary>
            public Task<HttpResponseMessage> Post(object body) => MakePostRequest("v1/feedback", body);
        }

        sealed class AuthStates : IAuthStateService
        {
            public AuthState CurrentAuthenticatedUser { get; set; } = new AuthState();
            public AuthenticationState CurrentState => CurrentAuthenticatedUser.CurrentState();
            public User CurrentUser { get; set; }
            public Task<AuthState> Get() => Task.FromResult(CurrentAuthenticatedUser);
            /// <summary>
            /// Upsert applies the change straight to the held state, so LogIn and LogOut below take
            /// effect at once on what the client sees.
            /// </summary>
            public Task Upsert(Action<AuthState> upsertAction) { upsertAction(CurrentAuthenticatedUser); return Task.CompletedTask; }
            public Task<bool> Delete() => Task.FromResult(true);
        }

        [Fact]
        public async Task A_request_goes_under_its_apis_base_path_with_the_common_headers_and_the_signed_in_users_token()
        {
            // DeviceCultureInfo is static, so this culture stays set for later tests; it is what
            // Accept-Language carries.
            AppConfig.DeviceCultureInfo = new CultureInfo("nb-NO");
            var recorder = new Recorder();
            var auth = new AuthStates();
            // The second argument, access-1, is what shows up as the bearer token.
            auth.CurrentAuthenticatedUser.LogIn("refresh", "access-1", "install");
            var client = new ReminderClient(new HttpClient(recorder), auth);

            var answer = await client.Get(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc));

            var request = recorder.Request;
            Assert.Equal(HttpMethod.Get, request.Method);
            Assert.Equal("http://127.0.0.1:5080/trail/maintenance-reminder", request.RequestUri.GetLeftPart(UriPartial.Path));
            // The UTC date is written in round-trip form with its colons escaped as %3A.
            Assert.Equal("?receivedAfter=2024-01-02T03%3A04%3A05.0000000Z&includeDeleted=true", request.RequestUri.Query);
            Assert.Equal("IND", request.Headers.GetValues("Ext-Sku").Single());
            Assert.Equal("dallevik-app", request.Headers.GetValues("Ext-Client-Id").Single());
            Assert.Equal("nb-NO", request.Headers.AcceptLanguage.Single().Value);
            Assert.Equal("bearer", request.Headers.Authorization.Scheme, ignoreCase: true);
            Assert.Equal("access-1", request.Headers.Authorization.Parameter);
            Assert.Equal(recorder.Answer, answer);

            await client.Post(new { Description = "Great trail" });
            Assert.Equal("http://127.0.0.1:5080/trail/v1/feedback", recorder.Request.RequestUri.AbsoluteUri);
            Assert.Equal("application/json", recorder.Request.Content.Headers.ContentType.MediaType);
            Assert.Equal("{\"Description\":\"Great trail\"}", recorder.Body);

            // After sign-out the same client sends no Authorization header.
            auth.CurrentAuthenticatedUser.LogOut();
            await client.Get(null);
            Assert.Null(recorder.Request.Headers.Authorization);
            Assert.Equal("?includeDeleted=true", recorder.Request.RequestUri.Query);
        }
    }
}
