/*
 * Wraps another IHttpServiceClient so every GET is forwarded unchanged, and its response is
 * recorded with the diagnostic service before being returned. Each record takes a new network call
 * id and is always filed as a GET against the configured Auth0 logout URI. Responses other than
 * 200 are recorded with zero size and a logout-failure note, and successful ones with an estimated
 * body size.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Splat;

namespace DalleVik.Portable.Services;

public class LoggedHttpServiceClient : IHttpServiceClient, IEnableLogger
{
    private readonly IHttpServiceClient baseHttpClient;
    private readonly IDiagnosticService diagnosticService;

    public LoggedHttpServiceClient(IHttpServiceClient baseHttpClient, IDiagnosticService diagnosticService)
    {
        this.baseHttpClient = baseHttpClient;
        this.diagnosticService = diagnosticService;
    }
    
    public HttpRequestHeaders RequestHeaders => baseHttpClient.RequestHeaders;

    public async Task<HttpResponseMessage> GetAsync(System.Uri uri, CancellationToken cancellationToken)
    {
        var response = await baseHttpClient.GetAsync(uri, cancellationToken);
        await RecordNetworkCall(response);
        return response;
    }
        
    private async Task RecordNetworkCall(HttpResponseMessage response)
    {
        // The start time is taken after the response has arrived, so it marks when the record was
        // made.
        DateTime start = DateTime.UtcNow;
        int networkId = DiagnosticsLogger.NextNetworkCallId;

        // Any status other than 200 counts as a failure here, including other 2xx codes such as
        // 204.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            this.Log().Debug("Response code was not 200 await client.GetAsync(config.Auth0Logout, new CancellationToken(false));");
            diagnosticService.RecordNetworkCall(networkId, "GET", start, AppConfig.Auth0Logout.AbsoluteUri, 0, 0, "Failed to logout of Auth0");
        }
        else
        {
            try
            {
                int networkSize = await GetResponseSize(response);
                diagnosticService.RecordNetworkCall(networkId, "GET", start, AppConfig.Auth0Logout.AbsoluteUri, 0, networkSize);
            }
            catch (Exception)
            {
                // A failure while measuring the size is swallowed so the caller still gets the
                // response. With a debugger attached, execution pauses here.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
        }
    }

    private async Task<int> GetResponseSize(HttpResponseMessage response)
    {            
        // Size is the body's character count times two, two bytes per UTF-16 char; a 500-character
        // body records 1000.
        return ((await response?.Content?.ReadAsStringAsync())?.Length ?? 0) * 2;
    }
}
