/*
 * Turns coordinates into an address and free text into the first matching place through the Mapbox
 * Geocoding v5 places endpoint, sending the access token in the query string. Both methods apply a
 * five-second timeout when the caller supplies no cancellation source. Reverse lookups swallow
 * every exception and return null, while forward lookups let HTTP and deserialization errors reach
 * the caller.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AsyncOAuth;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.Mapbox;
using Splat;

namespace DalleVik.Portable.Services
{
    public class MapboxGeocodeService : IGeocodeService
    {
        /// <summary>
        /// Appends the path directly, so the configured API base URL must end with a slash.
        /// </summary>
        private static string MapboxBaseUrl => AppConfig.MapboxApiBaseUrl + "geocoding/v5/mapbox.places/";

        private readonly string mapBoxClientKey;
        private HttpClient httpClient;

        public MapboxGeocodeService(HttpClient httpClient, MapboxConfiguration mapboxConfiguration)
        {
            mapBoxClientKey = mapboxConfiguration.MapboxAccessToken;
            this.httpClient = httpClient;
        }

        /// <summary>
        /// Returns null for a null coordinate, for any exception, or when the response deserializes
        /// to null.
        /// </summary>
        public async Task<Address> ReverseGeocode(ILatLon coordinate, CancellationTokenSource cts = null)
        {
            if (coordinate == null)
            {
                return null;
            }

            // Mapbox expects longitude first; InvariantCulture keeps a dot as decimal separator,
            // so longitude 10.75, latitude 59.91 gives ".../10.75,59.91.json?access_token=...".
            var etaString = string.Format(CultureInfo.InvariantCulture, "{0}{1},{2}.json?access_token={3}", MapboxBaseUrl, coordinate.Longitude, coordinate.Latitude, mapBoxClientKey);

            if (cts == null)
            {
                // A supplied source is used as is, with whatever timeout the caller gave it.
                cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            }

            try
            {
                var response = await httpClient.GetAsync(etaString, cts.Token);

                // The status code is not checked here; a body that does not deserialize ends in
                // the empty catch and yields null.
                var lookup = await response.DeserializeResponse<LocationLookupDto>();

                return lookup?.ToAddress();
            }
            catch (Exception)
            {
            }

            return null;
        }

        public async Task<MapboxFeature> Geocode(string searchText, CancellationTokenSource cts = null)
        {
            var encodedSearchText = CleanAndEncodeSearchText(searchText);
            var etaString = $"{MapboxBaseUrl}{encodedSearchText}.json?access_token={mapBoxClientKey}";

            if (cts == null)
            {
                cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            }

            var response = await httpClient.GetAsync(etaString, cts.Token)
                           .ConfigureAwait(false);

            // Unlike ReverseGeocode, a failed status throws to the caller.
            response.EnsureSuccessStatusCode();

            var searchResults = await response.DeserializeResponse<ForwardGeocodeResponse>()
                              .ConfigureAwait(false);

            // Only the first feature is returned; null when the response or its feature list is
            // missing or empty.
            var feature = searchResults?.Features?.FirstOrDefault();

            return feature;
        }

        private static string CleanAndEncodeSearchText(string searchText)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                // Empty or null input yields a path of just ".json".
                return string.Empty;
            }

            // truncate the search text to no more then 256 characters to ensure the GET request isn't too long
            var truncatedSearchText = searchText;

            // Length is counted before encoding, so the encoded text can be longer than 256
            // characters.
            if (truncatedSearchText.Length > 256)
            {
                truncatedSearchText = truncatedSearchText.Substring(0, 256);
            }

            return Utility.UrlEncode(truncatedSearchText);
        }
    }
}
