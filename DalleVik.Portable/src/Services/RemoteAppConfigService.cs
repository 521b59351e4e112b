/*
 * Pulls a key-value configuration dictionary from the remote app-config client and applies it in
 * three places. Local settings are saved through the configuration service, trail-condition prompt
 * settings are set straight on the riding-conditions service, and remote feature flags are
 * persisted in a singleton repository and handed to the feature service. Each value starts from
 * its current default and is replaced only when its key is present. When the fetch fails or
 * returns null, or the flags cannot be parsed, the flags fall back to the stored copy or to
 * defaults. The settings collected in locals are written in a finally block, so they are saved
 * even when reading fails part-way.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.Device;
using DalleVik.Portable.Storage;
using Splat;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public class RemoteAppConfigService : IRemoteAppConfigService, IEnableLogger
    {
        private readonly IConfigurationService configService;
        private readonly IAppConfigServiceClient appConfigServiceClient;
        private readonly IRidingConditionsService conditionsService;
        private readonly Common.Events.IEventHub eventHub;
        private readonly IFeatureService featureService;
        private readonly IDeviceInfoService deviceInfoService;
        /// <summary>
        /// Holds the persisted flag set that is used when remote values cannot be read.
        /// </summary>
        private readonly ISingletonRepository<RemoteFeatureFlags> remoteFeatureFlagsRepository;

        public RemoteAppConfigService(
            IConfigurationService configService,
            IAppConfigServiceClient appConfigServiceClient,
            IRidingConditionsService conditionsService,
            Common.Events.IEventHub eventHub,
            IFeatureService featureService,
            IDeviceInfoService deviceInfoService,
            ISingletonRepository<RemoteFeatureFlags> remoteFeatureFlagsRepository)
        {
            this.configService = configService;
            this.appConfigServiceClient = appConfigServiceClient;
            this.conditionsService = conditionsService;
            this.eventHub = eventHub;
            this.featureService = featureService;
            this.deviceInfoService = deviceInfoService;
            this.remoteFeatureFlagsRepository = remoteFeatureFlagsRepository;
        }

        /// <summary>
        /// Gets the configuration values in the app config tables which are not application specific
        /// </summary>
        public async Task GetAppConfigValues()
        {
            // These locals start at the built-in defaults, and each is overwritten only after its
            // key converts. The finally block saves whatever they hold at that point.
            var trackerMaxInactivityMinutes = Models.Configuration.DefaultTrackerMaxInactivityPeriodInMinutes;
            var feedbackUsagePeriodMinutes = FeedbackPromptConfiguration.DefaultFeedbackUsagePeriodMinutes;
            var defaultVehicleLocationPollingSeconds = ConnectedVehicleLocationService.VehicleLocationPollingSeconds;
            // Starts at the current report lifespan, so a failed fetch or a null dictionary keeps
            // that value.
            double defaultSnowTimeHrs = conditionsService.ReportLifespanInHours;
            var defaultVehicleLocationAlertPollingSeconds = ConnectedVehicleActiveAlertService.VehicleLocationAlertPollingSeconds;

            try
            {
                var serviceConfigDictionary = await appConfigServiceClient.Get();

                if (serviceConfigDictionary != null)
                {
                    // A value that fails to convert, such as abc for an int, throws out to the
                    // outer catch. Settings read before it keep their new values, and later ones
                    // keep their defaults.
                    trackerMaxInactivityMinutes = GetAppConfigValue<int>(serviceConfigDictionary, "appconfigMaxInactivePeriod", Models.Configuration.DefaultTrackerMaxInactivityPeriodInMinutes);
                    GetAppConfigValue<int>(serviceConfigDictionary, "appconfigGroupRideMaxInactivePeriodSeconds", Models.Configuration.DefaultGroupRideMaxInactivePeriodSeconds);
                    feedbackUsagePeriodMinutes = GetAppConfigValue<int>(serviceConfigDictionary, "appconfigFeedbackUsagePeriodMinutes", FeedbackPromptConfiguration.DefaultFeedbackUsagePeriodMinutes);
                    defaultVehicleLocationPollingSeconds = GetAppConfigValue<int>(serviceConfigDictionary, "appconfigVehicleLocationPollingSeconds", ConnectedVehicleLocationService.VehicleLocationPollingSeconds);
                    defaultVehicleLocationAlertPollingSeconds = GetAppConfigValue<int>(serviceConfigDictionary, "appconfigVehicleLocationAlertPollingSeconds", ConnectedVehicleActiveAlertService.VehicleLocationAlertPollingSeconds);

                    try
                    {
                        var remoteFlags = new RemoteFeatureFlags();
                        // DeclaredOnly limits this to properties declared on RemoteFeatureFlags
                        // itself, so inherited properties are neither read nor persisted.
                        var flagProperties = remoteFlags.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

                        foreach (var property in flagProperties)
                        {
                            // Each property is read from appconfig followed by its name, so a
                            // property Foo maps to the key appconfigFoo. A missing key sets false,
                            // not the stored value. A value such as yes throws and sends control
                            // to the inner catch.
                            property.SetValue(remoteFlags, GetAppConfigValue<bool>(serviceConfigDictionary, "appconfig" + property.Name, false));
                        }

                        // Copies every flag onto the stored instance rather than replacing it. The
                        // freshly built object, not the stored one, is then handed to the feature
                        // service.
                        await remoteFeatureFlagsRepository.Upsert(f =>
                        {
                            foreach (var property in flagProperties)
                            {
                                property.SetValue(f, property.GetValue(remoteFlags));
                            }
                        });

                        featureService.InitializeRemoteFeatureFlags(remoteFlags);
                    }
                    catch (Exception e)
                    {
                        this.Log().Warn(e, "Unable to parse remote feature flags -- RemoteAppConfigService.GetAppConfigValues");
                        // After a parse failure the stored flags, or the defaults, are used, and
                        // the trail-condition settings below are still read.
                        await LoadOrDefaultRemoteFeatureFlags();
                    }

                    // Get "Report A Condition" Values
                    conditionsService.StationaryTimeInMinutes = GetAppConfigValue<double>(serviceConfigDictionary, "appconfigTrailConditionsStationaryTimeInMinutesBeforePrompt", conditionsService.StationaryTimeInMinutes);

                    conditionsService.MinimumVisibleZoom = GetAppConfigValue<double>(serviceConfigDictionary, "appconfigTrailConditionsMinimumVisibleZoom", conditionsService.MinimumVisibleZoom);
                    
                    // The remote value is in feet while the service holds meters. The fallback is
                    // therefore the current meters value converted to feet, and the result is
                    // converted back to meters; the miles setting below works the same way.
                    conditionsService.StationaryDistanceInMeters = Models.Units.Distance.InFeet(GetAppConfigValue<double>(serviceConfigDictionary, "appconfigTrailConditionsStationaryDistanceInFeetToTriggerPrompt", Models.Units.Distance.InMeters(conditionsService.StationaryDistanceInMeters).Feet)).Meters;
                    conditionsService.DistanceIntervalForPromptInMeters = Models.Units.Distance.InStatuteMiles(GetAppConfigValue<double>(serviceConfigDictionary, "appconfigTrailConditionsDistanceInMilesBeforePrompt", Models.Units.Distance.InMeters(conditionsService.DistanceIntervalForPromptInMeters).Miles)).Meters;
                    // Kept only in a local. It is saved through the configuration service in the
                    // finally block rather than being set on the conditions service.
                    defaultSnowTimeHrs = GetAppConfigValue<double>(serviceConfigDictionary, "appconfigTrailConditionsReportLifespanInHours", conditionsService.ReportLifespanInHours);
                }
                else
                {
                    // A null dictionary changes no settings and only loads the stored or default
                    // flags.
                    await LoadOrDefaultRemoteFeatureFlags();
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Unable to get appconfig values -- RemoteAppConfigService.GetAppConfigValues");
                await LoadOrDefaultRemoteFeatureFlags();
            }
            finally
            {
                try
                {
                    // Runs on success and failure alike, writing the five collected values in one
                    // change.
                    configService.ApplyChanges(config =>
                        {
                            config.TrackerMaxInactivityPeriodInMinutes = trackerMaxInactivityMinutes;
                            config.TripFeedbackPromptDurationMinutes = feedbackUsagePeriodMinutes;
                            config.VehicleLocationPollingSeconds = defaultVehicleLocationPollingSeconds;
                            config.VehicleLocationAlertPollingSeconds = defaultVehicleLocationAlertPollingSeconds;
                            config.TrailConditionDefaultReportLifespanInHours = defaultSnowTimeHrs;
                        });
                }
                catch (Exceptions.SafeMutexDeadlockException e)
                {
                    // Only the mutex deadlock exception is caught here, and it is written to the
                    // console. Any other exception from ApplyChanges propagates to the caller.
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Uses the persisted flags when present. Otherwise it builds the defaulted set, persists
        /// it by copying each declared property, and uses that. Errors are logged and swallowed; in
        /// that case this call does not initialize the feature service.
        /// </summary>
        private async Task LoadOrDefaultRemoteFeatureFlags()
        {
            try
            {
                var remoteFlags = await remoteFeatureFlagsRepository.Get();

                if (remoteFlags == null)
                {
                    remoteFlags = RemoteFeatureFlags.Defaulted();
                    var flagProperties = remoteFlags.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);

                    await remoteFeatureFlagsRepository.Upsert(f =>
                    {
                        foreach (var property in flagProperties)
                        {
                            property.SetValue(f, property.GetValue(remoteFlags));
                        }
                    });
                }

                featureService.InitializeRemoteFeatureFlags(remoteFlags);
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Unable to get get defaulted remote feature flags -- RemoteAppConfigService.LoadOrDefaultRemoteFeatureFlags");
            }
        }

        /// <summary>
        /// Returns the fallback when the key is missing. Otherwise it converts the string with
        /// invariant culture, so 2.5 reads as 2.5 on any locale and True or false convert to bool.
        /// A string that does not fit T throws, and the callers' catch blocks deal with it.
        /// </summary>
        private T GetAppConfigValue<T>(Dictionary<string, string> config, string key, T defaultValueIfKeyNotFound)
        {
            if (!config.ContainsKey(key))
            {
                return defaultValueIfKeyNotFound;
            }

            return (T)Convert.ChangeType(config[key], typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
