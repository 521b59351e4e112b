/*
 * Declares fetching a VehicleSpec for a Vehicle, with an optional CancellationToken that defaults
 * to none.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.VehicleSpecs;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IVehicleSpecsService
    {
        Task<VehicleSpec> GetVehicleSpec(Vehicle vehicle, CancellationToken cancellationToken = default(CancellationToken));
    }
}
