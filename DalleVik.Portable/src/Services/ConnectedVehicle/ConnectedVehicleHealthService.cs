/*
 * Serves vehicle telemetry either from data already stored on a garage member or freshly fetched
 * from the health service client. The Guid overloads load the Vehicle from the repository and
 * delegate to the IGarageable overloads. GetAsync only reads the stored
 * ConnectedTelemetryProperties and makes no network call. UpdateAndGetAsync fetches new telemetry
 * and applies it to the object, and in the Guid path it also upserts the vehicle so the repository
 * keeps the new values.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
	public class ConnectedVehicleHealthService
		: ServiceClientBase, IConnectedVehicleHealthService
	{
		readonly IFeatureService featureService;
		readonly IConnectedVehicleHealthServiceClient connectedVehicleHealthServiceClient;
		readonly IRepository<Vehicle> vehicleRepository;

		public ConnectedVehicleHealthService(
			IFeatureService featureService,
			IConnectedVehicleHealthServiceClient connectedVehicleHealthServiceClient,
			IRepository<Vehicle> vehicleRepository,
			System.Net.Http.HttpClient httpClient,
			IAuthStateService authService)
			: base(httpClient, authService)
		{
			this.featureService = featureService;
			this.connectedVehicleHealthServiceClient = connectedVehicleHealthServiceClient;
			this.vehicleRepository = vehicleRepository;
		}

		public async Task<IConnectedTelemetry> GetAsync(Guid vehicleGuid, CancellationToken cancellationToken = new CancellationToken())
		{
			var vehicle = await GetVehicleAsync(vehicleGuid);
			var telemetry = await GetAsync(vehicle, cancellationToken);

			return telemetry;
		}

		/// <summary>
		/// Returns null when the vehicle, its connected data or its telemetry properties are null;
		/// the token is not used.
		/// </summary>
		public Task<IConnectedTelemetry> GetAsync(IGarageable vehicle, CancellationToken cancellationToken = new CancellationToken())
		{
			var telemetry = vehicle?.ConnectedDataProperties?.ConnectedTelemetryProperties;

			return Task.FromResult(telemetry);
		}

		public async Task<IConnectedTelemetry> UpdateAndGetAsync(Guid vehicleGuid, CancellationToken cancellationToken = new CancellationToken())
		{
			var vehicle = await GetVehicleAsync(vehicleGuid);
			var telemetry = await UpdateAndGetAsync(vehicle, cancellationToken);

			// When the fetch yields nothing, the stored vehicle is neither changed here nor
			// upserted, and a vehicle missing from the repository also ends with null.
			if (telemetry != null)
			{
				// This applies the values again to the same object the inner call already updated,
				// then persists it.
				vehicle.ApplyNewTelemetryValues(telemetry);
				await this.vehicleRepository.Upsert(vehicle);
			}

			return telemetry;
		}

		public async Task<IConnectedTelemetry> UpdateAndGetAsync(IGarageable garageMember, CancellationToken cancellationToken = new CancellationToken())
		{
			// A null member or a null Guid short-circuits to null without any request.
			if (garageMember?.Guid == null)
				return null;

			var telemetry = await connectedVehicleHealthServiceClient.GetAsync(garageMember.Guid, cancellationToken);

			if (telemetry != null)
			{
				// A Vehicle with no connected data is given a new ConnectedVehicleData before the
				// values are applied.
				if (garageMember is Vehicle vehicle && garageMember.ConnectedDataProperties == null)
				{
					vehicle.ConnectedVehicleData = new ConnectedVehicleData();
				}
				garageMember.ApplyNewTelemetryValues(telemetry);
			}
			else
			{
				// When no telemetry comes back, only Equipment clears its old values; a Vehicle
				// keeps whatever telemetry it had.
				if (garageMember is Equipment equipment)
				{
					equipment.ClearTelemetryValues();
				}
			}

			return telemetry;
		}

		private async Task<Vehicle> GetVehicleAsync(Guid vehicleGuid)
			=> await vehicleRepository.Get(vehicleGuid.ToString());
	}
}
