/*
 * Fetches points of interest over HTTP in three ways: places within a radius of a coordinate, one
 * place by its id, and premium sponsor places. Each method builds a query URI with
 * invariant-culture formatting and sends it through the base class GET helper with an optional
 * cancellation source. It throws on a non-success status and converts the deserialized DTO into
 * model objects. An empty body or a null DTO gives an empty list, or null for the single-place
 * lookup, rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi;
using Splat;

namespace DalleVik.Portable.Services
{
    public class PlaceServiceClient : ServiceClientBase, IEnableLogger, IPlaceServiceClient
    {
        protected override bool AllowAsAnonymous => true;

        /// <summary>
        /// Relative path segment shared by every request. The radius and id lookups append to it
        /// directly, while the sponsor lookup puts the search API base URL in front of it.
        /// </summary>
        private string controllerName = "place";

        public PlaceServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService) { }

        /// <summary>
        /// The flag picks both the endpoint and the limit parameter. Example: 45.5, -122.6, 1000
        /// with includeClubSponsors false gives
        /// place/standard?latitude=45.5&amp;longitude=-122.6&amp;metersRadius=1000&amp;maxResults=50&amp;poiTypes=Food,Medical,Lodging,Fuel.
        /// With true it gives place?...&amp;maxStandardResults=50 and no type filter.
        /// </summary>
        public async Task<IEnumerable<PointOfInterest>> Get(double latitude, double longitude, double metersRadius, bool includeClubSponsors = true, CancellationTokenSource tokenSource = null)
        {
            var pois = new List<PointOfInterest>();

            this.Log().Debug("Calling CVC place service");

            var maxResultsParam = includeClubSponsors ? "maxStandardResults" : "maxResults";
            var endpointSuffix = includeClubSponsors ? string.Empty : "/standard";
            var optionalPoiTypesParam = includeClubSponsors ? string.Empty : "&poiTypes=Food,Medical,Lodging,Fuel"; //standard pois are Food, Medical, Lodging, Fuel

            // Invariant culture keeps the decimal point a period, so a device locale that uses
            // commas cannot alter the coordinates in the query.
            var requestUriWithParams = string.Format(CultureInfo.InvariantCulture, "{0}{1}?latitude={2}&longitude={3}&metersRadius={4}&{5}=50{6}", controllerName, endpointSuffix, latitude, longitude, metersRadius, maxResultsParam, optionalPoiTypesParam);

            using (var response = await this.MakeGetRequest(requestUriWithParams, tokenSource).ConfigureAwait(false))
            {
                // A non-success status throws here before any parsing, so callers see a failed
                // call as an exception, not as an empty list.
                response.EnsureSuccessStatusCode();

                // With no content the method skips deserialization and returns the empty list
                // created above.
                if (this.HasContent(response))
                {
                    var responseObject = await response.DeserializeResponse<PlacesDto>().ConfigureAwait(false);

                    if (responseObject != null)
                    {
                        pois = responseObject.ConvertToPointsOfInterest();
                    }
                }

                return pois;
            }
        }

        /// <summary>
        /// The id goes into the path as is, giving place/{id}. The result stays null when the
        /// response has no content or deserializes to null.
        /// </summary>
        public async Task<PointOfInterest> Get(string id, CancellationTokenSource tokenSource = null)
        {
            PointOfInterest poi = null;

            this.Log().Debug("Calling CVC place service get by id");

            var requestUriWithParams = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", controllerName, id);

            using (var response = await this.MakeGetRequest(requestUriWithParams, tokenSource).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                if (this.HasContent(response))
                {
                    var responseObject = await response.DeserializeResponse<PlacesFeatureDto>().ConfigureAwait(false);

                    if (responseObject != null)
                    {
                        poi = responseObject.ConvertToPointOfInterest();
                    }
                }

                return poi;
            }
        }

        public async Task<IEnumerable<PointOfInterest>> GetAllSponsors(DateTime lastUpdateDate, bool includeInactive = false, bool includeDeleted = false, CancellationTokenSource tokenSource = null)
        {
            var pois = new List<PointOfInterest>();

            this.Log().Debug("Calling Search place/sponsor service");

            // The base URL and controller name are joined with no separator between them, giving
            // an absolute URI instead of the relative form the other two lookups use.
            var requestUriWithParams = string.Format(CultureInfo.InvariantCulture, "{0}{1}?PremiumOnly=true", AppConfig.SearchApiBaseUrl, controllerName);

            using (var response = await this.MakeGetRequest(requestUriWithParams, tokenSource).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                if (this.HasContent(response))
                {
                    var responseObject = await response.DeserializeResponse<PlacesDto>().ConfigureAwait(false);

                    if (responseObject != null)
                    {
                        pois = responseObject.ConvertToPointsOfInterest();
                    }
                }

                return pois;
            }
        }
    }
}
