/*
 * Declares retrieval of connected telemetry for a vehicle, which can be identified either by its
 * Guid or by an IGarageable. Both forms have a Get and an UpdateAndGet variant, and every method
 * takes an optional CancellationToken that defaults to none.
 */
using DalleVik.Portable.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehicleHealthService
    {
        Task<IConnectedTelemetry> GetAsync(Guid vehicleGuid, CancellationToken cancellationToken = default(CancellationToken));
        Task<IConnectedTelemetry> GetAsync(IGarageable vehicle, CancellationToken cancellationToken = default(CancellationToken));
        Task<IConnectedTelemetry> UpdateAndGetAsync(Guid vehicleGuid, CancellationToken cancellationToken = default(CancellationToken));
        Task<IConnectedTelemetry> UpdateAndGetAsync(IGarageable vehicle, CancellationToken cancellationToken = default(CancellationToken));
    }
}
