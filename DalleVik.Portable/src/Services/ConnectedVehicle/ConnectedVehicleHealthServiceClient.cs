/*
 * Fetches a vehicle's telemetry with a GET to /v3/vehicle-telemetry, passing the vehicle Guid as
 * the vehicleId query parameter, and maps the VehicleTelemetryContract response to the
 * VehicleTelemetry model. Every failure, including a non-success status, ends in a null result
 * instead of an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using System.Net.Http;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.Telemetry;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using Splat;
using Polaris.ConnectedVehicle.Contracts.Telemetry;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
	public class ConnectedVehicleHealthServiceClient :
		ServiceClientBase,
		IConnectedVehicleHealthServiceClient
	{
		const string ControllerName = "/v3/vehicle-telemetry";

		public ConnectedVehicleHealthServiceClient(HttpClient httpClient, IAuthStateService authService)
			: base(httpClient, authService)
		{
		}
		
		public async Task<VehicleTelemetry> GetAsync(Guid vehicleGuid, CancellationToken cancellationToken = new CancellationToken())
		{
			var queryParams = new QueryStringCollection
			{
				["vehicleId"] = vehicleGuid.ToString()
			};

			try
			{
				using (var response =
					await MakeGetRequest(
						controller: ControllerName,
						tokenSource: CreateLinkedCTS(cancellationToken),
						queryString: queryParams))
				{
					// This throws inside the try, so an error status is caught below and reaches
					// the caller as null.
					response.EnsureSuccessStatusCode();

					if (HasContent(response))
					{
						var value = await response.DeserializeResponse<VehicleTelemetryContract>();

						// A deserialized null fails this pattern check and falls through to the
						// null return.
						if (value is VehicleTelemetryContract contract)
							return contract.ToModel();
					}
				}
			}
			catch (Exception e)
			{
				// network exceptions are swallowed, anything else is logged as a warning
				if (!e.IsNetworkException())
				{
					this.Log().Warn($"Failed to retrieve connected vehicle telemetry data for guid {vehicleGuid}: {e.Message}");
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null for the default token, so the request runs without a caller token;
		/// otherwise it returns a source linked to the caller's token, which cancels when that
		/// token does.
		/// </summary>
		CancellationTokenSource CreateLinkedCTS(CancellationToken ct)
		{
			if (ct == default)
				return null;

			return CancellationTokenSource.CreateLinkedTokenSource(ct);
		}
	}
}
