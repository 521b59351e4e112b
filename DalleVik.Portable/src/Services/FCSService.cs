/*
 * Looks up which features are available for a vehicle model or a single vehicle. Results live in
 * an in-memory cache keyed by the model ID or VIN string, and the remote client is called only on
 * a cache miss or a forced refresh. Each fetched result is stored under its key, and both lookups
 * share that one cache. The boolean checks call the lookups without forcing a refresh, so repeated
 * checks reuse cached data. Empty input, a missing result or a swallowed exception makes a check
 * return false.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Storage;
    using Splat;

    public class FCSService : IFCSService, IEnableLogger
    {
        private readonly IFCSServiceClient fcsServiceClient;
        /// <summary>
        /// Model IDs and VINs are written to this same cache instance, so both lookups use one key
        /// space.
        /// </summary>
        private readonly IInMemoryDataCache<FCSModelPlatform> cache;

        public FCSService(
            IFCSServiceClient fcsServiceClient,
            IInMemoryDataCache<FCSModelPlatform> cache)
        {
            this.fcsServiceClient = fcsServiceClient;
            this.cache = cache;
        }

        public async Task<FCSModelPlatform> GetFeaturesByModelID(string modelID, bool forceRefresh = false)
        {
            FCSModelPlatform result = null;

            if (string.IsNullOrEmpty(modelID))
            {
                return result;
            }

            try
            {
                // forceRefresh bypasses a present entry; the fetched value then overwrites that
                // key in the cache.
                if (this.cache.ContainsKey(modelID) && !forceRefresh)
                {
                    result = this.cache.Retrieve(modelID);
                }
                else
                {
                    // Whatever the client returns is stored, even if it is null.
                    result = await this.fcsServiceClient.GetFeaturesByModelID(modelID);
                    this.cache.Store(modelID, result);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and dropped, so callers get null both when no data
                // exists and when the lookup failed.
                this.Log().Warn(e, $"Failed to retrieve features by ModelId '{modelID}.");
            }

            return result;
        }

        public async Task<FCSModelPlatform> GetFeaturesByVin(string vin, bool forceRefresh = false)
        {
            FCSModelPlatform result = null;

            if (string.IsNullOrEmpty(vin))
            {
                return result;
            }

            try
            {
                if (this.cache.ContainsKey(vin) && !forceRefresh)
                {
                    result = this.cache.Retrieve(vin);
                }
                else
                {
                    result = await this.fcsServiceClient.GetFeaturesByVin(vin);
                    this.cache.Store(vin, result);
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to get features by VIN '{vin}'.");
            }

            return result;
        }

        public async Task<bool> IsFeatureEnabledForModel(string modelId, string feature)
        {
            if (string.IsNullOrEmpty(modelId)
                || string.IsNullOrEmpty(feature))
            {
                return false;
            }

            var featureEntry = await this.GetFeaturesByModelID(modelId);

            if (featureEntry != null)
            {
                // Every item in the platform is searched, and the first available feature whose
                // name matches exactly returns true.
                foreach (var item in featureEntry.Items)
                {
                    if (item.Features.Any(f => f.Name == feature && f.IsAvailable))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public async Task<bool> IsFeatureEnabledForVehicle(string vin, string feature)
        {
            if (string.IsNullOrEmpty(vin)
                || string.IsNullOrEmpty(feature))
            {
                return false;
            }

            var featureEntry = await this.GetFeaturesByVin(vin);

            if (featureEntry != null)
            {
                foreach (var item in featureEntry.Items)
                {
                    if (item.Features.Any(f => f.Name == feature && f.IsAvailable))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public async Task<bool> IsFeatureEnabledForModelId(string modelId, string featureName)
        {
            if (string.IsNullOrEmpty(modelId)
                || string.IsNullOrEmpty(featureName))
            {
                return false;
            }

            // Unlike IsFeatureEnabledForModel, this check looks only at the first item and asks it
            // through IsFeatureAvailable.
            var fcsModelPlatform = await GetFeaturesByModelID(modelId);

            // A null at any step, or an empty Items list, yields false through the
            // null-conditional chain.
            return fcsModelPlatform?.Items?.FirstOrDefault()?.IsFeatureAvailable(featureName) ?? false;
        }
    }
}
