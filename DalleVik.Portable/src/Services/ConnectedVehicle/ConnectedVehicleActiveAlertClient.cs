/*
 * Reads and deletes the active alerts a vehicle has, found by its VIN, through the
 * connected-vehicle API under api/v1/active-alerts. Get sends the VIN and a deleted-items flag as
 * query parameters and maps each returned item to the app's alert model with its locations
 * emptied. DeleteActiveAlert sends a delete for one notification type.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
	public class ConnectedVehicleActiveAlertClient : ServiceClientBase, IConnectedVehicleActiveAlertClient
	{
		private const string BaseRoute = "api/v1";
		private const string EndpointName = "active-alerts";

		protected override Uri BaseUri => new Uri(AppConfig.ConnectedVehicleApiBaseUrl);

		public ConnectedVehicleActiveAlertClient(
			HttpClient httpClient,
			IAuthStateService authService) : base(httpClient, authService)
		{

		}

		public async Task<List<ConnectedVehicleActiveAlert>> Get(string vin, bool includeDeleted = false)
		{
			var queryParams = new QueryStringCollection();
			queryParams["vin"] = vin;
			// Written as lowercase true or false, where bool.ToString would give True or False.
			queryParams["includeDeleted"] = includeDeleted ? "true" : "false";

			using (var response = await this.MakeGetRequest($"{BaseRoute}/{EndpointName}",null, queryParams))
			{
				response.EnsureSuccessStatusCode();

				if (this.HasContent(response))
				{
					var activesAlerts = new List<ConnectedVehicleActiveAlert>();

					var result = await response.DeserializeResponse<List<ActiveAlertDto>>();

					if (result != null)
					{

						foreach (var item in result)
						{
							//OK to NOT request Locations for PhoneApp
							var convertedItem = item.ConvertToConnectedVehicleActiveAlert();
							convertedItem.Locations.Clear();

							activesAlerts.Add(convertedItem);
						}

					}

					// An empty list comes back when the body deserializes to null; null is
					// returned only when the response has no content.
					return activesAlerts;
				}
			}

			return null;
		}

		public async Task DeleteActiveAlert(string vin, string notificationType)
		{
			var relativeUrl = $"{BaseRoute}/{EndpointName}?vin={vin}&notificationType={notificationType}";

			using (var response = await this.MakeDeleteRequest(relativeUrl))
			{
				response.EnsureSuccessStatusCode();
			}
		}
	}
}
