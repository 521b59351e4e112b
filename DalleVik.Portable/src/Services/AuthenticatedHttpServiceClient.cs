/*
 * Wraps another IHttpServiceClient so that every GET first sets the wrapped client's Authorization
 * header from the current authenticated user, then forwards the call. If there is no user, or the
 * user gives no header value, an UnauthorizedAccessException is thrown before anything is sent.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services;

public class AuthenticatedHttpServiceClient : IHttpServiceClient
{
    private readonly IAuthStateService authStateService;
    private readonly IHttpServiceClient baseHttpClient;

    public AuthenticatedHttpServiceClient(IHttpServiceClient baseHttpClient, IAuthStateService authStateService)
    {
        this.baseHttpClient = baseHttpClient;
        this.authStateService = authStateService;
    }

    public HttpRequestHeaders RequestHeaders => baseHttpClient.RequestHeaders;

    public async Task<HttpResponseMessage> GetAsync(System.Uri uri, CancellationToken cancellationToken)
    {
        EnsureAuthenticationReady();
        return await baseHttpClient.GetAsync(uri, cancellationToken);
    }

    private void EnsureAuthenticationReady()
    {
        var headerValue = authStateService.CurrentAuthenticatedUser?.GetAuthorizationHeaderValue();
        // The header goes onto the wrapped client's shared request headers rather than onto a
        // single request, so it stays set for later calls through that client.
        baseHttpClient.RequestHeaders.Authorization = headerValue ?? throw new UnauthorizedAccessException("AuthStateService.GetAuthorizationHeaderValue: User not logged in");
    }
}
