using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Droid.LocalServices;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using XLabs.Platform.Services;
using Xunit;
using static DalleVik.Tests.RemoteOperations.RemoteOpsTestHost;
using AppConfig = DalleVik.Portable.AppConfig;

namespace DalleVik.Tests.Backend;

/// <summary>The servers the app names by host (place search, geocoding, weather, network time), reached through the settings
/// pointed at the backend stand-in, which answers from what was stored on it.</summary>
[Collection(nameof(BackendVehiclesJobTests))]
public class OutsideServersJobTests
{
    /// <summary>The backend started once for these tests on free ports (its NTP port too), with two places stored near
    /// 45,-93, one far away, and a trail system's observation.</summary>
    static readonly Lazy<Task<(string Root, int Ntp)>> Backend = new(async () =>
    {
        int port = FreePort(), ntp;
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            ntp = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        var main = Assembly.Load("Backend").GetType("Backend.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        main.Invoke(null, new object[] { new[] { $"--Port={port}", $"--Mqtt:Port={FreePort()}", $"--Ntp:Port={ntp}" } });
        var root = $"http://127.0.0.1:{port}";
        using var http = new HttpClient();
        for (int i = 0; ; i++)
        {
            try { (await http.GetAsync(root + "/oidc/.well-known/openid-configuration")).EnsureSuccessStatusCode(); break; }
            catch (HttpRequestException) when (i < 100) { await Task.Delay(100); }
        }
        var token = JsonNode.Parse(await (await http.PostAsync(root + "/oidc/token", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["grant_type"] = "password", ["username"] = "rider@example.com" }))).Content.ReadAsStringAsync())["access_token"].ToString();
        http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        async Task Store(string path, string json) =>
            (await http.PostAsync(root + path, new StringContent(json, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        await Store("/trail/place", Place("Trailside Fuel", "fuel", 45.01, -93.01));
        await Store("/trail/place", Place("Pine Lodge", "lodging", 44.99, -92.99));
        await Store("/trail/place", Place("Far Cafe", "food", 47.5, -93.0));
        await Store("/aeris/observations", "{\"lat\":45.0,\"lon\":-93.0,\"tempF\":18,\"weather\":\"Light Snow\",\"sunriseISO\":\"2026-12-14T07:40:00-06:00\","
            + "\"sunsetISO\":\"2026-12-14T16:32:00-06:00\",\"precipMM\":2.5,\"snowDepthCM\":\"30\"}");
        return (root, ntp);
    });

    static string Place(string name, string category, double lat, double lon) => "{\"type\":\"Feature\",\"geometry\":{\"type\":\"Point\",\"coordinates\":["
        + FormattableString.Invariant($"{lon},{lat}") + $"]}},\"properties\":{{\"name\":\"{name}\",\"poiCategory\":[\"{category}\"],\"address\":{{\"city\":\"Forest Lake\",\"state\":\"MN\"}}}}}}";

    /// <summary>Points the outside servers' settings at the backend for the test's run, and back afterwards.</summary>
    static async Task WithSettings(Func<Task> test)
    {
        var (root, ntp) = await Backend.Value;
        var s = AppConfig.Settings;
        var saved = (s.FactualApiBaseUrl, s.YelpApiBaseUrl, s.MapboxApiBaseUrl, s.AerisApiBaseUrl, s.NtpHost, s.NtpPort);
        (s.FactualApiBaseUrl, s.YelpApiBaseUrl, s.MapboxApiBaseUrl, s.AerisApiBaseUrl, s.NtpHost, s.NtpPort) =
            (root + "/factual/", root + "/yelp", root + "/mapbox/", root + "/aeris/", "127.0.0.1", ntp);
        try { await test(); }
        finally { (s.FactualApiBaseUrl, s.YelpApiBaseUrl, s.MapboxApiBaseUrl, s.AerisApiBaseUrl, s.NtpHost, s.NtpPort) = saved; }
    }

    /// <summary>The map's points-of-interest search goes online and lists the two stored places inside the visible box (each under its category), not the far one.</summary>
    [Fact]
    public Task PoiSearchListsTheStoredPlacesInsideTheBox() => WithSettings(async () =>
    {
        var search = new DroidPOISearchService(new Network(), new PointOfInterestRepository(BlobCache.InMemory, null, null));

        var (pois, online) = await search.StartPOISearch(new GeoCoordinate(44.9, -93.1), new GeoCoordinate(45.1, -92.9));

        Assert.True(online);
        Assert.Equal(new[] { ("Pine Lodge", POIType.Lodging), ("Trailside Fuel", POIType.Fuel) }, pois.Select(p => (p.Name, p.POIType)).OrderBy(p => p.Name));
        Assert.Equal(45.01, pois.Single(p => p.POIType == POIType.Fuel).GeoCoordinate.Latitude);
    });

    /// <summary>Yelp's search finds the stored places in the bounds and tags each with the filter it was found under.</summary>
    [Fact]
    public Task YelpSearchTagsTheStoredPlacesWithTheirCategory() => WithSettings(async () =>
    {
        var businesses = await new YelpServiceClient().SearchForDefaultPOITypes(new GeoCoordinate(44.9, -93.1), new GeoCoordinate(45.1, -92.9));

        Assert.Equal(new[] { ("Trailside Fuel", "servicestations"), ("Pine Lodge", "hotel") }, businesses.Select(b => (b.Name, b.CategoryFilter)));
        Assert.Equal(-92.99, businesses[1].Location.Coordinate.Longitude);
    });

    /// <summary>The place search geocodes a stored place by part of its name; a name never stored is not found.</summary>
    [Fact]
    public Task GeocodingFindsAStoredPlaceByName() => WithSettings(async () =>
    {
        var geocoder = new MapboxGeocodeService(new HttpClient(), new MapboxConfiguration(AppConfig.AppSku, AppConfig.Environment));

        var feature = await geocoder.Geocode("pine lodge");

        Assert.Equal(("Pine Lodge", "poi", -92.99, 44.99), (feature.Text, feature.Type, feature.Center[0], feature.Center[1]));
        Assert.Contains(feature.Context, c => c.Type == "place" && c.Text == "Forest Lake");
        Assert.Null(await geocoder.Geocode("Nowhere Inn"));
    });

    /// <summary>The trail system drawer's weather is the observation stored at its place; elsewhere there is none.</summary>
    [Fact]
    public Task WeatherIsTheObservationStoredAtThePlace() => WithSettings(async () =>
    {
        var (observations, rain, snow) = await new WeatherServiceClient().Get(45.0, -93.0);

        var ob = observations.Responses[0].Observation;
        Assert.Equal((18, "Light Snow", "2026-12-14T07:40:00-06:00"), (ob.Temperature, ob.Weather, ob.Sunrise));
        Assert.Equal(2.5, rain.Response[0].Periods.Single().Observation.PrecipMM);
        Assert.Equal("30", snow.Response.Periods[0].SnowDepthInCm);
        await Assert.ThrowsAsync<HttpRequestException>(() => new WeatherServiceClient().Get(40.0, -100.0));
    });

    /// <summary>The network time comes from the backend's clock over UDP, and SyncTime calibrates with it.</summary>
    [Fact]
    public Task NetworkTimeIsTheBackendsClock() => WithSettings(async () =>
    {
        var time = await new NtpServiceClient().GetNetworkTimeAsync();

        Assert.InRange(time, DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow.AddSeconds(2));
        await SyncTime.Synchronize();
        // A sync that another test's clock read started holds the lock; it reads the settings again on each of its tries.
        var synced = typeof(SyncTime).GetField("isTimeSynced", BindingFlags.Static | BindingFlags.NonPublic);
        for (int i = 0; i < 100 && !(bool)synced.GetValue(null); i++)
            await Task.Delay(100);
        Assert.True((bool)synced.GetValue(null));
    });
}
