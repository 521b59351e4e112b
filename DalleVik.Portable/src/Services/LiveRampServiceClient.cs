/*
 * Sends the tagging query as a GET relative to a fixed LiveRamp base URI, using the shared service
 * client plumbing, with a 45-second limit. A non-success status or any other exception is logged
 * as a warning and not rethrown.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Splat;

namespace DalleVik.Portable.Services; 

public class LiveRampServiceClient : ServiceClientBase, ILiveRampServiceClient
{
    protected override Uri BaseUri => new Uri("https://di.rlcdn.com/api/");

    public LiveRampServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
    {            
    }
        
    /// <inheritdoc />
    public async Task SendLiveRampTaggingData(string url)
    {
        try
        {
            var requestMessage = await CreateHttpRequestMessage(HttpMethod.Get, url, true);
            // The token source cancels itself 45000 ms after it is created, which bounds the whole
            // send and the wait for headers.
            var cancellationTokenSource = new CancellationTokenSource(45000);
            cancellationTokenSource.Token.ThrowIfCancellationRequested();
            using (var response = await HttpClient.SendAsync(requestMessage, cancellationTokenSource.Token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
            }
        }
        catch (Exception e)
        {
            this.Log().Warn(e, "Failed to send live ramp tagging data.");
        }
    }
}
