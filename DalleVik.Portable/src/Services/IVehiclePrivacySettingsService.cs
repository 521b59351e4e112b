/*
 * Declares reading a vehicle's privacy settings, with an optional force flag, and writing settings
 * back; extends the connected-vehicle summary data handler interface.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IVehiclePrivacySettingsService : IConnectedVehicleSummaryDataHandler
    {
        Task<VehiclePrivacySettings> Get(Vehicle vehicle, bool force = false);

        Task Put(VehiclePrivacySettings settings);
    }
}
