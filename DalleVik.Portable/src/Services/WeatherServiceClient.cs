/*
 * Fetches three Aeris weather reports for one coordinate pair, one after another on a shared
 * client with a 30-second timeout, and returns them together. Each path ends in '?' or '&' so that
 * Fetch can append the API credentials as query parameters.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models.Dto;
using Newtonsoft.Json;

namespace DalleVik.Portable.Services
{
    /// <summary>The trail system drawer's weather: current observation, the last day's rainfall and the snow depth, from the Aeris API.</summary>
    public class WeatherServiceClient
    {
        static string BaseUrl => AppConfig.AerisApiBaseUrl;
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public async Task<Tuple<AerisApiObservationsDto, AerisApiRainFallDto, AerisApiSnowDepthDto>> Get(double latitude, double longitude)
        {
            // The invariant culture keeps the decimal point a dot, so the comma between latitude
            // and longitude stays unambiguous on every device.
            var place = string.Format(CultureInfo.InvariantCulture, "{0},{1}", latitude, longitude);
            return Tuple.Create(
                await Fetch<AerisApiObservationsDto>("observations/" + place + "?"),
                await Fetch<AerisApiRainFallDto>("observations/archive/" + place + "?from=-24hours&"),
                await Fetch<AerisApiSnowDepthDto>("observations/summary/" + place + "?"));
        }

        static async Task<T> Fetch<T>(string pathAndQuery)
        {
            // A non-success status makes GetStringAsync throw, so one failed report fails the
            // whole call; a missing id or secret is sent as an empty value.
            var json = await client.GetStringAsync(BaseUrl + pathAndQuery + "client_id=" + Uri.EscapeDataString(AppConfig.AerisID ?? "") + "&client_secret=" + Uri.EscapeDataString(AppConfig.AerisSecret ?? ""));
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
