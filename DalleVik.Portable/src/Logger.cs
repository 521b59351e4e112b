/*
 * Posts login and startup events to the server log service. Every public method builds a shared
 * dictionary of app, device, configuration and user details, then adds event-specific keys. It
 * then posts the dictionary at Info level under "Mobile.Login" or "Mobile.Startup". A failed post
 * never propagates to the caller: network exceptions are dropped silently, and other exceptions
 * are written to the local log as warnings. Device details are read on the main thread through a
 * thread helper that is created only when first needed.
 */
using System;
using System.Collections.Generic;
using Splat;
using System.Threading.Tasks;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable
{
    public class Logger : IEnableLogger
    {
        private readonly IRideTypeService rideTypeService;
        private readonly Lazy<IThreadInvocationHelper> threadHelper;
        private IServerLogServiceClient serverLogServiceClient;
        private DeviceInformationServiceBase device;
        private INetworkConnectivityService networkConnectivityService;

        public Logger(Func<IThreadInvocationHelper> threadHelperProvider, IServerLogServiceClient serverLogServiceClient, DeviceInformationServiceBase device, INetworkConnectivityService networkConnectivityService, IRideTypeService rideTypeService)
        {
            // The provider is not called here; Lazy calls it on the first access to Value inside
            // CreateAppAndDeviceInfoEntries.
            this.threadHelper = new Lazy<IThreadInvocationHelper>(threadHelperProvider);
            this.serverLogServiceClient = serverLogServiceClient;
            this.device = device;
            this.networkConnectivityService = networkConnectivityService;
            this.rideTypeService = rideTypeService;
        }

        public async Task DoPreLoginLogging(string guid, string browser = null, string availableBrowsers = null)
        {
            // Keys assigned after this line overwrite same-named keys from the shared set; for
            // example, "event" is always replaced.
            var entries = await CreateAppAndDeviceInfoEntries();
            entries["event"] = "preLogin";
            entries["correlationId"] = guid;
            if (browser != null)
            {
                entries["browser"] = browser;
            }

            if (availableBrowsers != null)
            {
                entries["availableBrowsers"] = availableBrowsers;
            }

            try
            {
                // Post is not awaited, so only exceptions thrown during the call itself reach this
                // catch.
                this.serverLogServiceClient.Post(LogLevel.Info, "Mobile.Login", entries);
            }
            catch (Exception e)
            {
                // Network failures are expected while offline and are dropped without any local
                // log entry.
                if (!e.IsNetworkException())
                {
                    LogHost.Log(this).Warn(e, "Unable to post login log");
                }
            }
        }

        public async Task DoPostLoginLogging(string guid, UserProfileDetail user)
        {
            var entries = await CreateAppAndDeviceInfoEntries();
            entries["event"] = "postLogin";
            entries["correlationId"] = guid;
            // When user is null, "user" keeps the shared value: the signed-in profile's email or
            // "anonymous".
            if (user != null)
            {
                entries["user"] = user.Email;
            }

            try
            {
                serverLogServiceClient.Post(LogLevel.Info, "Mobile.Login", entries);
            }
            catch (Exception e)
            {
                if (!e.IsNetworkException())
                {
                    LogHost.Log(this).Warn(e, "Unable to post login log");
                }
            }
        }

        public async Task DoErrorLoginLogging(string guid, string error)
        {
            var entries = await CreateAppAndDeviceInfoEntries();
            entries["event"] = "errorLogin";
            entries["correlationId"] = guid;
            // The error string is stored as given, including null.
            entries["error"] = error;

            try
            {
                serverLogServiceClient.Post(LogLevel.Info, "Mobile.Login", entries);
            }
            catch (Exception e)
            {
                if (!e.IsNetworkException())
                {
                    LogHost.Log(this).Warn(e, "Unable to post error login log");
                }
            }
        }

        public async Task DoStartupLog()
        {
            var entries = await CreateAppAndDeviceInfoEntries();
            // Unlike the login events, the startup entry carries no correlationId.
            entries["event"] = "App startup";

            try
            {
                serverLogServiceClient.Post(LogLevel.Info, "Mobile.Startup", entries);
            }
            catch (Exception e)
            {
                if (!e.IsNetworkException())
                {
                    LogHost.Log(this).Warn(e, "Unable to post startup log");
                }
            }
        }

        private async Task<Dictionary<string, object>> CreateAppAndDeviceInfoEntries()
        {
            // The configuration service is resolved on every call, so the current DeviceGuid is
            // read each time.
            var configurationService = AppIoC.Resolve<IConfigurationService>();
            var config = configurationService.CurrentConfiguration;
            // These locals are captured by the main-thread lambda and are read only after the
            // await completes, so the dictionary sees the assigned values.
            string timeZone = string.Empty;           
            string displaySize = string.Empty;
            string osVersion = string.Empty;
            string manufacturer = string.Empty;
            string hardwareVersions = string.Empty;
            // All device queries are made on the main thread; this method resumes only after they
            // finish.
            await this.threadHelper.Value.InvokeOnMainThreadAsync(() =>
            {
                timeZone = device.GetTimeZone();
                // A device with Width 1080 and Height 1920 gives "1080x1920".
                displaySize = $"{device.Width}x{device.Height}";
                osVersion = device.GetFirmwareVersion();
                manufacturer = device.GetManufacturer();
                hardwareVersions = device.GetHardwareVersion();
            });

            var entries = new Dictionary<string, object>
            {
                ["versionAndBuild"] = AppConfig.VersionAndBuildNumber,
                ["gitCommit"] = AppConfig.GitCommit,
                ["appDisplayName"] = AppConfig.AppDisplayName,
                ["currentRideType"] = rideTypeService.CurrentRideType.ToString(),
                ["deviceId"] = config.DeviceGuid,
                ["timeZone"] = timeZone,
                ["displaySize"] = displaySize,
                ["osVersion"] = osVersion,
                ["manufacturer"] = manufacturer,
                ["user"] = "anonymous",
                ["hardwareVersion"] = hardwareVersions,
                ["carrier"] = this.networkConnectivityService.Carrier
            };

            // The null-conditional operator yields null when no user is authenticated, which
            // leaves "user" as "anonymous".
            var userProfileDetail = AppIoC.Resolve<IAuthStateService>().CurrentAuthenticatedUser?.Profile;
            if (userProfileDetail != null)
            {
                entries["user"] = userProfileDetail.Email;
            }

            return entries;
        }
    }
}
