/*
 * Declares an asynchronous contract for fetching an FCSModelPlatform by model ID or VIN, and for
 * asking whether a named feature is enabled for a vehicle or model.
 */
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using System.Collections.Concurrent;

namespace DalleVik.Portable.Services
{
    public interface IFCSService
    {
        /// <summary>
        /// Callers that omit forceRefresh pass false.
        /// </summary>
        Task<FCSModelPlatform> GetFeaturesByModelID(string modelID, bool forceRefresh = false);
        Task<FCSModelPlatform> GetFeaturesByVin(string vin, bool forceRefresh = false);
        Task<bool> IsFeatureEnabledForVehicle(string vin, string feature);
        Task<bool> IsFeatureEnabledForModel(string modelId, string feature);
        Task<bool> IsFeatureEnabledForModelId(string modelId, string feature);
    }
}
