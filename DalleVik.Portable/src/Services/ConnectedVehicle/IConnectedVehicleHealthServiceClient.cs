/*
 * Declares a client that fetches VehicleTelemetry for a vehicle Guid, with an optional
 * CancellationToken that defaults to none.
 */
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehicleHealthServiceClient
    {
        Task<VehicleTelemetry> GetAsync(Guid vehicleGuid, CancellationToken cancellationToken = default(CancellationToken));
    }
}
