using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Droid;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Xunit;
using static DalleVik.Tests.RemoteOperations.RemoteOpsTestHost;
using AppConfig = DalleVik.Portable.AppConfig;

namespace DalleVik.Tests.Backend;

/// <summary>Its tests point AppConfig's shared URLs at their backend, so they run alone.</summary>
[CollectionDefinition(nameof(BackendVehiclesJobTests), DisableParallelization = true)]
[Collection(nameof(BackendVehiclesJobTests))]
public class BackendVehiclesJobTests
{
    internal sealed class Localization : LocalizationServiceBase
    {
        public override CultureInfo GetCurrentCultureInfo() => CultureInfo.InvariantCulture;
        public override void SetLocale(CultureInfo ci) { }
        public override string GetSupportedAppLanguage(string appLanguage, string appLanguageWithRegion) => "en";
    }

    /// <summary>The backend program (stubs/Backend) started in this process on free ports of 127.0.0.1, with the settings given (a later one wins).</summary>
    internal static async Task<string> StartBackend(params string[] args)
    {
        int port = FreePort();
        var main = Assembly.Load("Backend").GetType("Backend.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        var run = (Task)main.Invoke(null, new object[] { new[] { $"--Port={port}", $"--Mqtt:Port={FreePort()}", $"--Ntp:Port={FreePort()}" }.Concat(args).ToArray() });
        var root = $"http://127.0.0.1:{port}";
        using var http = new HttpClient();
        for (int i = 0; !run.IsCompleted; i++)
        {
            try { (await http.GetAsync(root + "/oidc/.well-known/openid-configuration")).EnsureSuccessStatusCode(); return root; }
            catch (HttpRequestException) when (i < 100) { await Task.Delay(100); }
        }
        await run;
        return root;
    }

    /// <summary>Signs the rider in through the app's OIDC client and keeps the token where the app's vehicle client reads it.</summary>
    static async Task<VehicleServiceClient> SignIn(string rider)
    {
        var login = await new DroidOidcClient(new Localization()).LoginAsync(rider);
        Assert.False(login.IsError, login.Error);
        Assert.Equal(rider, login.Profile.Email);
        var users = new UserRepository(BlobCache.InMemory, new ConfigurationRepository(BlobCache.InMemory));
        await users.Upsert(u => u.AccessToken = login.AccessToken);
        return new VehicleServiceClient(users, null, null);
    }

    /// <summary>The vehicle the app posts and then changes for a signed-in rider comes back once in their list, not in another rider's.</summary>
    [Fact]
    public async Task SignedInRiderSeesTheVehicleTheAppPostedForThem()
    {
        var root = await StartBackend();
        var (trail, oidc) = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName);
        (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (root + "/trail/", root.Replace("http://", "") + "/oidc");
        try
        {
            var mine = await SignIn("rider@example.com");
            var vehicle = new Vehicle { Guid = Guid.NewGuid(), Name = "Trail sled", Vin = "1ABCD23EF4G567890" };
            await mine.Create(vehicle);
            vehicle.Name = "Race sled";
            await mine.Update(vehicle);

            var listed = Assert.Single(await mine.Get());
            Assert.Equal((vehicle.Guid, "Race sled", vehicle.Vin), (listed.Guid, listed.Name, listed.Vin));
            Assert.Empty(await (await SignIn("other@example.com")).Get());
        }
        finally
        {
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (trail, oidc);
        }
    }
}
