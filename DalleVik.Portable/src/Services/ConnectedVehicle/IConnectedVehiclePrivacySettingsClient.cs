/*
 * Declares reading a vehicle's privacy settings by VIN and writing them back as a DTO for that
 * VIN.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehiclePrivacySettingsClient
    {
        Task<VehiclePrivacySettings> Get(string vin);

        Task Put(string vin, VehiclePrivacySettingsDto dto);
    }
}
