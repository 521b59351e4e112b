/*
 * Gives the newest telemetry for a garage member by comparing telemetry cached on the item with
 * the latest from the telemetry client. It also records telemetry by saving the equipment to the
 * repository and then publishing. The id-based GetAsync loads the item from the repository and
 * delegates to the object-based overload. Debug output depends on showDebugInfo, which is set only
 * by its initializer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services.Equipments
{
    public class EquipmentTelemetryService : ServiceClientBase, IEquipmentTelemetryService
    {
        private readonly IFeatureService featureService;
        private readonly IEquipmentTelemetryServiceClient equipmentTelemetryServiceClient;
        private readonly IRepository<Equipment> equipmentRepository;
        private readonly bool showDebugInfo = false;

        public EquipmentTelemetryService(IFeatureService featureService,
            IEquipmentTelemetryServiceClient equipmentTelemetryServiceClient, IRepository<Equipment> equipmentRepository, System.Net.Http.HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
            this.featureService = featureService;
            this.equipmentTelemetryServiceClient = equipmentTelemetryServiceClient;
            this.equipmentRepository = equipmentRepository;
        }

        /// <summary>
        /// If the repository finds nothing, null reaches the other overload, which then returns
        /// null without calling the service.
        /// </summary>
        public async System.Threading.Tasks.Task<T> GetAsync<T>(Guid equipmentId, System.Threading.CancellationTokenSource token = null) where T : class, IConnectedTelemetry
        {
            var garageMember = await GetEquipmentFromRepository(equipmentId);
            return await GetAsync<T>(garageMember, token);
        }

        public async System.Threading.Tasks.Task<T> GetAsync<T>(IGarageable garageMember, System.Threading.CancellationTokenSource token = null) where T : class, IConnectedTelemetry
        {
            T localTelemetry = default;

            if (showDebugInfo)
            {
                Debug.WriteLine("Get EQUIPMENT incoming for Equipment '" + garageMember?.GuidKey + "'");
            }

            if (garageMember != null)
            {
                // The "as T" cast gives null when the cached telemetry is of a different type, so
                // the service value wins.
                localTelemetry = garageMember.ConnectedDataProperties?.ConnectedTelemetryProperties as T;

                T serviceTelemetry = await equipmentTelemetryServiceClient.GetLatestTelemetry<T>(garageMember.GuidKey, token);
                if (serviceTelemetry != null)
                {
                    // The service value is used when there is no local value or its timestamp is
                    // equal or newer, so ties go to the service. Example: local 10:00 and service
                    // 10:05 returns the service value; local 10:10 returns the local value and
                    // drops the service one.
                    if (localTelemetry == null || localTelemetry.MostRecentTelemetryTimestamp() <= serviceTelemetry.MostRecentTelemetryTimestamp())
                    {
                        if (showDebugInfo)
                        {
                            Debug.WriteLine("Get EQUIPMENT telemetry found from service for Equipment '" + garageMember.GuidKey + "'");
                        }

                        // The service values are applied to the member before returning, so its
                        // cached telemetry matches what the caller receives.
                        garageMember.ApplyNewTelemetryValues(serviceTelemetry);

                        return serviceTelemetry;
                    }
                }
            }
            if (showDebugInfo)
            {
                Debug.WriteLine("Get EQUIPMENT from device (may be null) for Equipment '" + garageMember?.GuidKey + "'");
            }
            // This may be null when the member is null or holds no telemetry of type T.
            return localTelemetry;
        }

        public async System.Threading.Tasks.Task RecordTelemetry(Equipment model, IConnectedTelemetry telemetry, System.Threading.CancellationTokenSource token = null)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The local save runs before publishing. If publishing throws, the repository update
            // stays in place.
            await equipmentRepository.Update(model, true, false);
            await equipmentTelemetryServiceClient.PublishTelemetry(model, telemetry, token);
        }

        private async System.Threading.Tasks.Task<IGarageable> GetEquipmentFromRepository(Guid equipmentId) => await equipmentRepository.Get(equipmentId.ToString(), false);
    }
}
