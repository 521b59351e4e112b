/*
 * Declares fetching a VehicleSpec by a model id string. The vehicle class code is optional and
 * defaults to null.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.VehicleSpecs;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IVehicleSpecsServiceClient
    {
        Task<VehicleSpec> GetVehicleSpec(string modelId, VehicleClassCode? classCode = default(VehicleClassCode?), CancellationToken cancellationToken = default(CancellationToken));
    }
}
