/*
 * Declares fetching vehicle privacy settings keyed only by a vin string.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IVehiclePrivacySettingsServiceClient
    {
        Task<VehiclePrivacySettings> Get(string vin);
    }
}
