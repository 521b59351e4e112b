/*
 * Fetches one Contentful entry as raw JSON: the id is appended to the configured base URL, and the
 * access token and device locale are sent as query parameters. A non-success status throws, and a
 * response with no content gives null.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using Splat;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services.Customer;

namespace DalleVik.Portable.Services.Contentful
{
	public class ContentfulServiceClient : ServiceClientBase, IContentfulServiceClient, IEnableLogger
	{
		public ContentfulServiceClient(
			HttpClient httpClient,
			IAuthStateService authService) : base(httpClient, authService)
		{

		}

		public async Task<JObject> GetById(string cmsId, CancellationToken cancellationToken = default)
		{
			var endpoint = $"{AppConfig.ContentfulUrl}{cmsId}";

			var queryParams = new QueryStringCollection();
			queryParams["access_token"] = AppConfig.ContentfulToken;
			queryParams["locale"] = AppConfig.DeviceCultureInfo.ToString();

			CancellationTokenSource tokenSource = null;
			// A linked source is made only for a caller-supplied token; with the default token,
			// null is passed and the request runs without that cancellation.
			if (cancellationToken != default(CancellationToken))
				tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

			using (var response = await this.MakeGetRequest(endpoint, tokenSource, queryParams))
			{
				response.EnsureSuccessStatusCode();

				if (this.HasContent(response))
				{
					var result = await response.Content.ReadAsStringAsync();

					var model = JObject.Parse(result);

					return model;
				}
			}

			return null;
		}
	}
}
