/*
 * Fetches model-platform feature data over HTTP from the FCS base URL in app configuration. Both
 * methods hit the same model-platforms route and differ only in the query parameter, ModelId or
 * Vin. Each one sends a GET and treats 401 as no data. Any other non-success status throws. When
 * the response has content, the DTO is deserialized and converted to the domain model. Exceptions
 * inside the request block are logged and turned into null, so callers only ever see a result or
 * null.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Threading.Tasks;
    using DalleVik.Portable;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using Splat;
    using System.Net;

    public class FCSServiceClient : ServiceClientBase, IFCSServiceClient, IEnableLogger
    {
        private const string BaseRoute = "api/v1";
        /// <summary>
        /// Resolves to "api/v1/model-platforms", a path relative to BaseUri.
        /// </summary>
        private const string ModelPlatformsRoute = BaseRoute + "/model-platforms";

        public FCSServiceClient(System.Net.Http.HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }

        /// <summary>
        /// A new Uri is built from the configured string each time the property is read.
        /// </summary>
        protected override Uri BaseUri => new Uri(AppConfig.FCSApiBaseUrl);

        public async Task<FCSModelPlatform> GetFeaturesByModelID(string modelID)
        {
            var qsc = new QueryStringCollection { ["ModelId"] = modelID };

            try
            {
                using (var response = await MakeGetRequest(ModelPlatformsRoute, queryString: qsc))
                {
                    // This is checked before EnsureSuccessStatusCode, so a 401 returns null
                    // quietly without throwing or logging a warning.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // User may not be logged in, or may not have
                        // access to this feature
                        return null;
                    }

                    // Any other non-success status throws here; the catch below logs it and the
                    // method returns null.
                    response.EnsureSuccessStatusCode();

                    if (this.HasContent(response))
                    {
                        var fcsDto = await response.DeserializeResponse<FCSModelPlatformDto>();

                        // If deserialization yields null, the null-conditional call passes that
                        // null on instead of throwing.
                        return fcsDto?.ConvertToFCSModelPlatform();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to retrieve FCS data for {modelID}");
            }

            return null;
        }

        public async Task<FCSModelPlatform> GetFeaturesByVin(string vin)
        {
            // The route is the same as for the model lookup; only the query key changes.
            var qsc = new QueryStringCollection { ["Vin"] = vin };

            try
            {
                using (var response = await MakeGetRequest(ModelPlatformsRoute, queryString: qsc))
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // User may not be logged in, or may not have
                        // access to this feature
                        return null;
                    }

                    response.EnsureSuccessStatusCode();

                    if (this.HasContent(response))
                    {
                        var fcsDto = await response.DeserializeResponse<FCSModelPlatformDto>();

                        return fcsDto?.ConvertToFCSModelPlatform();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to retrieve FCS data for '{vin}'.");
            }

            return null;
        }
    }
}
