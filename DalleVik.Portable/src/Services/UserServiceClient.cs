/*
 * Asks the configured service to delete the unit-test user's data by posting to a fixed endpoint.
 * It reports success as a boolean. The base URL and timeout both come from the configuration
 * repository, which is read on every call.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Dto;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services
{
	public class UserServiceClient : IEnableLogger
	{
		ConfigurationRepository configRepository;
		public UserServiceClient(ConfigurationRepository configRepository)
		{
			this.configRepository = configRepository;
		}

		/// <summary>
		/// Returns true for any 2xx status and false for other statuses. Exceptions thrown while
		/// reading configuration or sending the request propagate to the caller.
		/// </summary>
		public async Task<bool> HardDeleteUnitTestUserData()
		{
			var config = await configRepository.Get();

			using (var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(config.ServiceTimeoutMilliseconds)))
			{
				var ct = cts.Token;

				// The path is appended by string interpolation, so a ServicesUrl ending in a slash
				// yields a double slash.
				var url = $"{config.ServicesUrl}/users/unittest/data/delete";
				var hostUrl = new Uri(url);

				var request = new HttpRequestMessage();
				request.RequestUri = hostUrl;
				request.Method = HttpMethod.Post;

				var httpClient = new HttpClient();
				var response = await httpClient.SendAsync(request);

				return response.IsSuccessStatusCode ? true : false;
			}
		}

		class UserDeleteDto
		{
			public int Rides { get; set; }
			public int Waypoints { get; set; }
			public int Vehicles { get; set; }
			public int MaintenanceRecords { get; set; }
		}
	}
}
