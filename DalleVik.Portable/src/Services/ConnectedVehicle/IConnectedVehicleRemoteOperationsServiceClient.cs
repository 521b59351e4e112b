/*
 * Declares the client calls for listing a vehicle's remote operations, posting new ones and
 * fetching its eligibility, all keyed by VIN. Listing comes in two shapes: one yields the portable
 * RemoteOperation model, the other VehicleCommandUpdateContract from the contracts namespace. Both
 * listings can be narrowed by an optional code and an optional top count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.RemoteOperations.Contracts;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehicleRemoteOperationsServiceClient
    {
        Task<IEnumerable<RemoteOperation>> GetRemoteOperationsByVinAsync(
            string vin,
            string code = null,
            int? top = null,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<IEnumerable<VehicleCommandUpdateContract>> GetRemoteOpsByVinAsync(
            string vin,
            string code = null,
            int? top = null,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<RemoteOperation> PostRemoteOperationsAsync(
            string vin,
            string code,
            DateTime? startDate = null,
            IDictionary<string, object> additionalProperties = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Overload that posts several codes at once, each mapped to its own additional-property
        /// dictionary and all sharing one optional start date.
        /// </summary>
        Task<RemoteOperation> PostRemoteOperationsAsync(
            string vin,
            IDictionary<string, IDictionary<string, object>> codesAndAdditionalProperties,
            DateTime? startDate = null,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<Eligibility> GetEligibilityByVin(string vin);
    }
}
