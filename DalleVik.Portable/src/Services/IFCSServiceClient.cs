/*
 * Contract that fetches an FCSModelPlatform feature set either by model ID or by VIN.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IFCSServiceClient
    {
        Task<FCSModelPlatform> GetFeaturesByModelID(string modelID);
        Task<FCSModelPlatform> GetFeaturesByVin(string vin);
    }
}
