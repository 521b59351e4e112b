/*
 * Looks up a VehicleErrorCode for an error code string under a VehicleClassCode, with optional
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IVehicleErrorCodeServiceClient
    {
        Task<VehicleErrorCode> GetErrorCodeInformation(
            VehicleClassCode classCode,
            string errorCode,
            CancellationTokenSource cancellationTokenSource = null);
    }
}
