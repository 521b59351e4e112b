/*
 * Fetches the rider's health check over HTTP and deserializes it, turning every failure into an
 * exception. The base URL and rider ID are read from the configuration repository on each call,
 * and the request has a ten-second timeout.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.Services
{
	public class HealthCheckServiceClient
	{
		ConfigurationRepository configRepository;

		public HealthCheckServiceClient(ConfigurationRepository configRepository)
		{
			this.configRepository = configRepository;
		}

		public async Task<HealthCheck> Get(CancellationToken token = default(CancellationToken))
		{
			var config = await this.configRepository.Get();

			using (var httpClient = new HttpClient ()) {
                httpClient.Timeout = TimeSpan.FromSeconds(10);
				var uri = config.HealthCheckApiUrl + "/v2/riders/" + config.RiderId;
				HttpResponseMessage response;
				try {
					// A timeout or cancellation of the token surfaces as TaskCanceledException and
					// is rethrown as TimeoutException; any other request failure becomes
					// HealthCheckException.
					response = await httpClient.GetAsync (uri, token)
                                               .ConfigureAwait(false);
				} catch (TaskCanceledException) {
					throw new TimeoutException ();
				} catch (Exception) {
					throw new HealthCheckException ();
				}

				switch (response.StatusCode) {
				case System.Net.HttpStatusCode.OK:
					var responseStream = await response.Content
                                                       .ReadAsStreamAsync()
                                                       .ConfigureAwait(false);
					var responseReader = new System.IO.StreamReader(responseStream);
					var responseContent = await responseReader.ReadToEndAsync()
                                                              .ConfigureAwait(false);

					var healthCheck = JsonConvert.DeserializeObject<HealthCheck>(responseContent);

                    // A body that parses but has no constants is rejected the same way as a failed
                    // request.
                    if (healthCheck.constants == null)
                        throw new HealthCheckException();
                    
                    return healthCheck;
				// Every status other than 200 OK is reported as a HealthCheckException carrying
				// the reason phrase.
				default:
					throw new HealthCheckException (response.ReasonPhrase);
				}
			}
		}
	}
}
