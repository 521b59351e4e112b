/*
 * Decides whether the remote wake action applies to a garage item and sends the wake request.
 * RequestRemoteWakeAsync delegates to the remote-operations client's batch post with a fixed set
 * of three command codes. IsRemoteWakeAvailable combines a global feature flag, vehicle ownership
 * by the signed-in user, connected eligibility, command support, the vehicle's sleep state, an FCS
 * platform feature and, when enabled, a subscription check. The constructor requires every
 * dependency, so the methods can use them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.RemoteOperations.Models;
using Splat;
using DalleVik.RemoteOperations.Models.TcuPlatform;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public class ConnectedVehicleRemoteWakeService : IConnectedVehicleRemoteWakeService, IEnableLogger
    {
        readonly IAuthStateService authStateService;
        readonly IRolesService rolesService;
        readonly IFeatureService featureService;
        readonly IConnectedVehicleSecuritySettingsClient connectedVehicleSecuritySettingsClient;
        readonly IConnectedVehicleRemoteOperationsServiceClient connectedVehicleRemoteOperationsServiceClient;
        readonly IThreadInvocationHelper threadHelper;
        readonly IFCSServiceClient fCSServiceClient;
        readonly INavigationService navigationService;

        private bool showDebugInfo;

        #region Constructor
        /// <summary>
        /// Each dependency is checked, and any null one throws ArgumentNullException naming the
        /// parameter.
        /// </summary>
        public ConnectedVehicleRemoteWakeService(
            IAuthStateService authStateService,
            IRolesService rolesService,
            IFeatureService featureService,
            IConnectedVehicleSecuritySettingsClient connectedVehicleSecuritySettingsClient,
            IConnectedVehicleRemoteOperationsServiceClient connectedVehicleRemoteOperationsServiceClient,
            IThreadInvocationHelper threadHelper,
            IFCSServiceClient fCSServiceClient,
            INavigationService navigationService)
        {
            this.authStateService = authStateService ?? throw new ArgumentNullException(nameof(authStateService));
            this.rolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
            this.featureService = featureService ?? throw new ArgumentNullException(nameof(featureService));
            this.connectedVehicleSecuritySettingsClient = connectedVehicleSecuritySettingsClient ?? throw new ArgumentNullException(nameof(connectedVehicleSecuritySettingsClient));
            this.connectedVehicleRemoteOperationsServiceClient = connectedVehicleRemoteOperationsServiceClient ?? throw new ArgumentNullException(nameof(connectedVehicleRemoteOperationsServiceClient));
            this.threadHelper = threadHelper ?? throw new ArgumentNullException(nameof(threadHelper));
            this.fCSServiceClient = fCSServiceClient ?? throw new ArgumentNullException(nameof(fCSServiceClient));
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Inherits the client's result rules: null when the post succeeds, a "failed"
        /// RemoteOperation on any request failure. An empty VIN throws ArgumentException.
        /// </summary>
        public async Task<RemoteOperation> RequestRemoteWakeAsync(string vin, CancellationToken cancellationToken = default)
        {
            // All three codes are sent with null additional properties in a single POST body.
            var codes = new Dictionary<string, IDictionary<string, object>>()
                {
                    { "0023", null },
                    { "0021", null },
                    { "0022", null }
                };
            return await connectedVehicleRemoteOperationsServiceClient.PostRemoteOperationsAsync(vin, codes, null, cancellationToken);
        }

        /// <summary>
        /// Only a Vehicle can qualify; any other IGarageable returns false. For a vehicle, every
        /// condition below must hold at once.
        /// </summary>
        public bool IsRemoteWakeAvailable(IGarageable garageable)
        {
            bool result = false;

            if (garageable is Portable.Models.Vehicle vehicle)
            {
                var userId = authStateService.CurrentAuthenticatedUser?.Profile?.RiderId;
                var isGlobalRemoteWakeEnabled = featureService.IsRemoteWakeEnabled();
                // If ConnectedDataProperties does not implement ISecurityAwareConnectedData, the
                // cast yields null and the user is treated as not the owner.
                var isVehicleOwner = (vehicle?.ConnectedDataProperties as ISecurityAwareConnectedData)?.IsUserOwner(userId) == true;
                var vehicleConditions = vehicle?.IsConnectedEligible == true;
                var remoteStartCommandCode = vehicle?.ConnectedVehicleData?.IsCommandCodeSupported(VehicleCommandCodes.RemoteWake) == true;
                // Wake is offered only while the TCU reports Asleep, so an awake vehicle returns
                // false.
                var isInjectableSleepingState = vehicle?.ConnectedVehicleData?.TcuRemoteWakeState == RemoteWakeStates.Asleep;
                // Only the first FCS platform item is consulted. A missing platform or an empty
                // item list counts as unavailable.
                var isRemoteWakeAvailableWithFCS = vehicle?.FCSModelPlatform?.Items?.FirstOrDefault()?.IsFeatureAvailable("RemoteWake") == true;

                // Defaults to true, so the subscription only matters when that feature flag is on.
                // For example, with the flag on, a connected-eligible vehicle and no valid
                // subscription, this becomes false and the method returns false.
                var isRTT2Eligible = true;

                if (featureService.IsRideCommandPlusSubscriptionsEnabled() && vehicle != null)
                {
                    if (vehicle.IsConnectedEligible == true)
                        isRTT2Eligible = vehicle.ConnectedVehicleData?.HasValidRideCommandPlusSubscription == true;
                }

                result = isGlobalRemoteWakeEnabled && isVehicleOwner && vehicleConditions && remoteStartCommandCode && isInjectableSleepingState && isRemoteWakeAvailableWithFCS && isRTT2Eligible;
            }
            return result;
        }

        #endregion
    }
}
