/*
 * Fetches the spec for a vehicle's model and class code. When one is found, it stores the spec on
 * the vehicle and saves the vehicle through the garage service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.VehicleSpecs;
using Splat;

namespace DalleVik.Portable.Services
{
    public class VehicleSpecsService : IVehicleSpecsService, IEnableLogger
    {
        private readonly IVehicleSpecsServiceClient vehicleSpecsServiceClient;
        private readonly IGarageService garageService;

        public VehicleSpecsService(IVehicleSpecsServiceClient vehicleSpecsServiceClient, IGarageService garageService)
        {
            this.vehicleSpecsServiceClient = vehicleSpecsServiceClient;
            this.garageService = garageService;
        }

        public async Task<VehicleSpec> GetVehicleSpec(Vehicle vehicle, CancellationToken cancellationToken = default)
        {
            var vehicleSpec = await vehicleSpecsServiceClient.GetVehicleSpec(vehicle.ModelId, vehicle.ClassCode, cancellationToken);
            // The client turns its own failures, cancellation included, into null. This check
            // makes a canceled call throw OperationCanceledException instead of looking like "no
            // spec", and it keeps the vehicle from being saved.
            cancellationToken.ThrowIfCancellationRequested();

            if (vehicleSpec != null)
            {
                vehicle.VehicleSpec = vehicleSpec;
                await garageService.UpsertVehicle(vehicle, true, false, true);
            }

            return vehicleSpec;
        }
    }
}
