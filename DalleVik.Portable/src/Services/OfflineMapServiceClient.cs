/*
 * Downloads a map style file as raw bytes from the configured map API base URL. The style path is
 * built from a fixed owner and the requested style id, with the access token in the query string.
 * The request may go out anonymously and is sent directly through the HttpClient; a non-success
 * status or any exception yields null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
	public class OfflineMapServiceClient : ServiceClientBase, IOfflineMapServiceClient
	{
		private static string accessToken = "YOUR_MAPBOX_ACCESS_TOKEN";
		private static string owner = "example-map-owner";

		private static string baseUrl => AppConfig.MapboxApiBaseUrl;

		public OfflineMapServiceClient(HttpClient httpClient, IAuthStateService authStateService) : base(httpClient, authStateService)
		{ }

		protected override bool AllowAsAnonymous => true;

		protected override Uri BaseUri => new Uri(baseUrl);

		public async Task<byte[]> GetStyleFileAsync(string styleId, CancellationTokenSource tokenSource = null)
		{
			var endPoint = $"styles/v1/{owner}/{styleId}?access_token={accessToken}";

			byte[] file = null;

			try
			{
				var request = await CreateHttpRequestMessage(HttpMethod.Get, endPoint, AllowAsAnonymous);
				// No-cache makes any cache revalidate with the server, so an outdated style is not
				// returned.
				request.Headers.CacheControl = new CacheControlHeaderValue() { NoCache = true };

				using (var response = await HttpClient.SendAsync(request))
				{
					if (response.IsSuccessStatusCode)
					{
						file = await response.Content.ReadAsByteArrayAsync();
					}
					return file;
				}
			}
			catch (Exception)
			{}

			return file;
		}
	}
}
