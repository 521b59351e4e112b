/*
 * Keeps live remote-operation subscriptions in step with whichever garage member is selected, and
 * also offers explicit subscribe and unsubscribe calls for vehicle updates. Initialize records the
 * selected member, attaches to the garage service's change events and subscribes that member.
 * After that, a selection change unsubscribes the previous member and subscribes the new one.
 * Setting up a vehicle first feeds its current eligibility and command status into the matching
 * message handler, then opens the live subscription, and finally subscribes to alerts when the
 * rider has permission. Failures are logged rather than thrown, and nothing happens while the
 * remote operations feature is off.
 */
using Polly;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using DalleVik.RemoteOperations.Services;
using DalleVik.RemoteOperations.Services.Platforms;
using Splat;

namespace DalleVik.Portable.Services.RemoteOperations
{
    public class RemoteSubscriptionsService : IRemoteSubscriptionsService, IEnableLogger
    {
        #region Private Properties

        /// <summary>
        /// Runs the eligibility and status queries and opens or closes subscriptions; this class
        /// only decides what to request and for which VIN.
        /// </summary>
        private readonly IRemoteOperationsService remoteOperationsService;
        /// <summary>
        /// Candidate handlers searched by GetMessageHandler; the first one whose OperationKey
        /// matches an operation serves it.
        /// </summary>
        private readonly IEnumerable<IRemoteOpsMessageHandler> remoteOpsMessageHandlers;
        private readonly IGarageService garageService;
        private readonly IFeatureService featureService;
        private readonly IAuthenticationService authenticationService;
        private readonly Extensions.IThreadInvocationHelper threadHelper;
        /// <summary>
        /// Member whose subscriptions are currently open, kept so they can be removed when the
        /// selection moves away from it.
        /// </summary>
        private IGarageable currentSelectedGarageMember;
        private bool showDebugInfo;
        /// <summary>
        /// Evaluated on every access, so a runtime change to the feature takes effect on the next
        /// call; a null feature service counts as disabled.
        /// </summary>
        private bool IsRemoteOperationsEnabled => featureService?.IsRemoteOperationsEnabled() ?? false;

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// Set only after Initialize has finished its first setup; both garage event handlers
        /// ignore events until then.
        /// </summary>
        public bool IsInitialized { get; protected set; }

        #endregion Public Properties

        #region Constructors

        public RemoteSubscriptionsService(IRemoteOperationsService remoteOperationsService,
                                            IEnumerable<IRemoteOpsMessageHandler> remoteOpsMessageHandlers,
                                            IGarageService garageService,
                                            IFeatureService featureService,
                                            IAuthenticationService authenticationService,
                                            Extensions.IThreadInvocationHelper threadHelper)
        {
            this.remoteOperationsService = remoteOperationsService;
            this.remoteOpsMessageHandlers = remoteOpsMessageHandlers;
            this.garageService = garageService;
            this.featureService = featureService;
            this.authenticationService = authenticationService;
            this.threadHelper = threadHelper;
        }

        #endregion Constructors

        #region Public Methods

        public async Task Initialize()
        {
            if (showDebugInfo) { };

            // Repeat calls return at once. When the feature is off, nothing is attached and
            // IsInitialized stays false, so a later call after the feature is enabled still
            // performs setup.
            if (IsInitialized || !IsRemoteOperationsEnabled) { return; };

            // Recorded before the event hookups so the first selection change knows which member
            // to unsubscribe.
            currentSelectedGarageMember = garageService.SelectedGarageMember;

            garageService.OnGarageMembersChanged += GarageService_OnGarageMembersChanged;
            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;

            // The event handlers are already attached, but IsInitialized is still false during
            // this await, so garage changes raised meanwhile are ignored.
            await SetupSubscriptionsForSelectedGarageMember(garageService.SelectedGarageMember);

            IsInitialized = true;

            if (showDebugInfo) { };
        }

        public async Task SubscribeToVehicleUpdates(TcuSubscriptionArgs.TcuSubscriptionOperations operation, IEnumerable<string> vins, Action<RemoteOpsMessageReceivedArgs> onMessageReceived)
        {
            // Returns for an empty list but not for a null one. With vins null, !vins?.Any() is
            // null and ?? false gives false, so execution continues. With an empty list, Any is
            // false, its negation is true, and the method returns.
            if (!IsRemoteOperationsEnabled || (!vins?.Any() ?? false)) return;

            try
            {
                // Throws InvalidEnumArgumentException for operations outside
                // VehicleSubscriptionOperations; the catch below logs it, so callers never see the
                // exception.
                ValidateSubscriptionOperation(TcuSubscriptionArgs.VehicleSubscriptionOperations, operation, "Vehicle Updates");

                var operationMessageHandler = GetMessageHandler(operation);

                // Without a registered handler nothing is subscribed, and only a console line
                // records it.
                if (operationMessageHandler != null)
                {
                    var args = new TcuSubscriptionArgs(operation, vins, null)
                    {
                        OperationMessageHandler = operationMessageHandler,
                    };

                    await remoteOperationsService.SubscribeToOperations(args);
                }
                else
                {
                    Console.WriteLine($"[MQTT] Could not find message handler to subscribe to Vehicle updates.");
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed to subscribe to vehicle '{operation}' updates.");
            }
        }

        public async Task UnsubscribeFromVehicleUpdates(TcuSubscriptionArgs.TcuSubscriptionOperations operations, IEnumerable<string> vins)
        {
            if (!IsRemoteOperationsEnabled || (!vins?.Any() ?? false)) return;

            try
            {
                ValidateSubscriptionOperation(TcuSubscriptionArgs.VehicleSubscriptionOperations, operations, "Vehicle Updates");

                // Unlike the subscribe path, no handler is looked up; the args carry only the
                // operations and VINs. Null and empty vins behave as in the subscribe method.
                var args = new TcuSubscriptionArgs(operations, vins);
                await remoteOperationsService.UnsubscribeFromOperations(args);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed to unsubscribe from vehicle updates.");
            }
        }

        #endregion Public Methods

        #region Protected Methods

        protected void GarageService_OnGarageMembersChanged(object sender, IEnumerable<IGarageable> e)
        {
            if (showDebugInfo) { };

            // A null member list is ignored, as is any list that arrives before initialization.
            if (e != null && IsInitialized)
            {
                SetupSubscriptionsForAllGarageMembers(e);
            }
        }

        protected void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            if (showDebugInfo) { };

            if (!IsInitialized) return;

            // Worked cases: a null new selection gives true. No previous selection with a non-null
            // e compares null with e.Guid and gives true. The same Guid as before gives false, so
            // reselecting the same member neither unsubscribes nor resubscribes.
            var isSelectedGarageMemberChanged = e is null || currentSelectedGarageMember?.Guid != e.Guid;

            if (isSelectedGarageMemberChanged && currentSelectedGarageMember != null)
            {
                RemoveSubscriptionsForDeselectedGarageMember(currentSelectedGarageMember);
            }

            // Updated before the new setup starts, so a further change during that setup
            // unsubscribes this member rather than the old one.
            currentSelectedGarageMember = e;

            if (e != null && isSelectedGarageMemberChanged)
            {
                // The setup task is not awaited, so this handler returns before the subscriptions
                // are opened; errors inside it are caught and logged by the setup method itself.
                SetupSubscriptionsForSelectedGarageMember(e).Forget();
            }
        }


        protected void SetupSubscriptionsForAllGarageMembers(IEnumerable<IGarageable> garageMembers)
        {
            if (showDebugInfo) { };

            try
            {
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed to setup subscription(s) for all garage members.");
            }

            if (showDebugInfo) { };
        }

        /// <summary>
        /// Opens up to three subscriptions for a vehicle in a fixed order: eligibility, command
        /// status, then alerts. Each stage is skipped when its handler is missing. An exception in
        /// one stage jumps to the catch below, leaving the later stages unopened.
        /// </summary>
        protected async Task SetupSubscriptionsForSelectedGarageMember(IGarageable garageMember)
        {
            // Read once up front for the alert permission check; null when there is no
            // authenticated user or profile.
            var riderId = authenticationService.CurrentAuthenticatedUser?.Profile?.RiderId;

            if (showDebugInfo) { };

            try
            {
                // Garage members that are not vehicles get no subscriptions.
                var vehicle = garageMember as Vehicle;

                if (vehicle != null)
                {
                    // A vehicle without a VIN cannot be addressed, so nothing is set up for it.
                    if (string.IsNullOrEmpty(vehicle.Vin))
                    {
                        return;
                    }

                    var meetsSubscriptionRequirements = true;

                    // The RideCommand+ gate applies only when that feature is on and
                    // IsConnectedEligible is exactly true; a null or false value keeps the default
                    // of true. Once the gate applies, missing ConnectedVehicleData counts as no
                    // valid subscription.
                    if (featureService.IsRideCommandPlusSubscriptionsEnabled() && vehicle.IsConnectedEligible == true)
                    {
                        meetsSubscriptionRequirements = vehicle.ConnectedVehicleData?.HasValidRideCommandPlusSubscription ?? false;
                    }

                    if (!meetsSubscriptionRequirements)
                    {
                        this.Log().Warn($"The Vehicle '{vehicle.Vin}' does not meet the RideCommand+ Subscription requirements - it will no subscribe to MQTT.");

                        if (showDebugInfo) { };

                        return;
                    }


                    // Shared by both command stages: still empty when the eligibility request is
                    // made, then filled from the vehicle's eligible command codes before the
                    // status request.
                    var eligibleCommandCodeList = new List<VehicleCommandCodes>();

                    var commandUpdateMessageHandler = GetMessageHandler(TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility);

                    if (commandUpdateMessageHandler != null)
                    {
                        if (showDebugInfo) { };

                        var eligibilityTcuArgs = await remoteOperationsService
                            .GetEligibilityOfOperations(new TcuCommandCodeArgs(vehicle.Vin, eligibleCommandCodeList));

                        // Current states are fed to the handler before subscribing, giving it a
                        // baseline before live messages arrive. Only results tagged RemoteCommandEligibility
                        // are processed.
                        foreach (var commandUpdate in eligibilityTcuArgs)
                        {
                            if (commandUpdate is ITcuCommandUpdate tcuCommandUpdate && tcuCommandUpdate.TcuOperation == TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility)
                            {
                                await commandUpdateMessageHandler.ProcessCommandUpdate(tcuCommandUpdate);
                            }
                        }


                        if (showDebugInfo) { };

                        // One VIN per subscription, paired with the handler that will process live
                        // messages for this operation.
                        var commandUpdateArgs = new TcuSubscriptionArgs()
                        {
                            Vins = new List<string> { vehicle.Vin },
                            SubscriptionOperation = TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility,
                            OperationMessageHandler = commandUpdateMessageHandler,
                        };

                        await remoteOperationsService.SubscribeToOperations(commandUpdateArgs);
                    }

                    var currentVehicleData = vehicle.ConnectedVehicleData;

                    // Without connected vehicle data the list stays empty and the status stage
                    // below is skipped.
                    if (currentVehicleData is not null)
                    {
                        // Only the keys are used; the values in EligibleCommandCodes play no part
                        // in which statuses are requested.
                        eligibleCommandCodeList.AddRange(currentVehicleData.EligibleCommandCodes.Keys);
                    }

                    // With zero command codes, status is neither requested nor subscribed.
                    if (eligibleCommandCodeList.Any())
                    {
                        var commandStatusMessageHandler = GetMessageHandler(TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates);
                        if (commandStatusMessageHandler != null)
                        {
                            if (showDebugInfo) { };

                            var eligibilityTcuArgs = await remoteOperationsService
                                .GetStatusOfOperations(new TcuCommandCodeArgs(vehicle.Vin, eligibleCommandCodeList));

                            // Same order as above: current statuses are processed first, then the
                            // live subscription is opened. Only RemoteCommandUpdates results are used.
                            foreach (var commandUpdate in eligibilityTcuArgs)
                            {
                                if (commandUpdate is ITcuCommandUpdate tcuCommandUpdate && tcuCommandUpdate.TcuOperation == TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates)
                                {
                                    await commandStatusMessageHandler.ProcessCommandUpdate(tcuCommandUpdate);
                                }
                            }

                            if (showDebugInfo) { };

                            var commandStatusArgs = new TcuSubscriptionArgs()
                            {
                                Vins = new List<string> { vehicle.Vin },
                                SubscriptionOperation = TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates,
                                OperationMessageHandler = commandStatusMessageHandler,
                            };

                            await remoteOperationsService.SubscribeToOperations(commandStatusArgs);
                        }
                    }

                    var alertUpdatesMessageHandler = GetMessageHandler(TcuSubscriptionArgs.TcuSubscriptionOperations.Alerts);
                    // Compared with == true because the chain yields null when
                    // ConnectedVehicleData is absent, and the vehicle then gets no alert
                    // subscription. Unlike the other stages, no current alert state is fetched
                    // first.
                    if (alertUpdatesMessageHandler != null && vehicle.ConnectedVehicleData?.DoesRiderHavePermission(riderId, "view_active_alerts") == true)
                    {
                        if (showDebugInfo) { };

                        var commandStatusArgs = new TcuSubscriptionArgs()
                        {
                            Vins = new List<string> { vehicle.Vin },
                            SubscriptionOperation = TcuSubscriptionArgs.TcuSubscriptionOperations.Alerts,
                            OperationMessageHandler = alertUpdatesMessageHandler,
                        };

                        await remoteOperationsService.SubscribeToOperations(commandStatusArgs);
                    }
                }
                else
                {
                    if (showDebugInfo) { };
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the exception, so callers, including the selection handler's
                // unawaited call, never see it.
                this.Log().Error(ex, $"Failed to setup subscription(s) for selected garage member.");
            }

            if (showDebugInfo) { };
        }

        /// <summary>
        /// Closes all three operation subscriptions for the VIN, whether or not setup opened them,
        /// in the order status, eligibility, alerts. Non-vehicle members and empty VINs are skipped
        /// just as in setup.
        /// </summary>
        protected void RemoveSubscriptionsForDeselectedGarageMember(IGarageable garageMember)
        {
            if (showDebugInfo) { };

            try
            {
                var vehicle = garageMember as Vehicle;

                if (vehicle != null)
                {
                    if (string.IsNullOrEmpty(vehicle.Vin))
                    {
                        return;
                    }

                    var commandStatusMessageHandler = GetMessageHandler(TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates);
                    if (commandStatusMessageHandler != null)
                    {
                        if (showDebugInfo) { };

                        var args = new TcuSubscriptionArgs()
                        {
                            Vins = new List<string> { vehicle.Vin },
                            SubscriptionOperation = TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates,
                            OperationMessageHandler = commandStatusMessageHandler,
                        };

                        // The returned task is not awaited, so the method moves on to the next
                        // operation without waiting for this unsubscribe to complete.
                        remoteOperationsService.UnsubscribeFromOperations(args);
                    }

                    var commandUpdateMessageHandler = GetMessageHandler(TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility);
                    if (commandUpdateMessageHandler != null)
                    {
                        if (showDebugInfo) { };

                        var args = new TcuSubscriptionArgs()
                        {
                            Vins = new List<string> { vehicle.Vin },
                            SubscriptionOperation = TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility,
                            OperationMessageHandler = commandUpdateMessageHandler,
                        };

                        remoteOperationsService.UnsubscribeFromOperations(args);
                    }

                    var alertUpdatesMessageHandler = GetMessageHandler(TcuSubscriptionArgs.TcuSubscriptionOperations.Alerts);
                    if (alertUpdatesMessageHandler != null)
                    {
                        if (showDebugInfo) { };

                        var args = new TcuSubscriptionArgs()
                        {
                            Vins = new List<string> { vehicle.Vin },
                            SubscriptionOperation = TcuSubscriptionArgs.TcuSubscriptionOperations.Alerts,
                            OperationMessageHandler = alertUpdatesMessageHandler,
                        };

                        remoteOperationsService.UnsubscribeFromOperations(args);
                    }
                }
                else
                {
                    if (showDebugInfo) { };
                }

            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed to remove subscription(s) for previously-selected garage member.");
            }

            if (showDebugInfo) { };
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Generic membership check using default equality. It returns normally when source
        /// contains operation, and otherwise throws InvalidEnumArgumentException naming both the
        /// operation and subscriptionKey.
        /// </summary>
        protected void ValidateSubscriptionOperation<T>(IEnumerable<T> source, T operation, string subscriptionKey)
        {
            if (!source.Contains(operation))
            {
                throw new InvalidEnumArgumentException($"The Operation '{operation}' is NOT supported by the '{subscriptionKey}' subscription.");
            }
        }

        /// <summary>
        /// Callers treat a null result as meaning this subscription should be skipped.
        /// </summary>
        protected IRemoteOpsMessageHandler GetMessageHandler(TcuSubscriptionArgs.TcuSubscriptionOperations operation)
        {
            IRemoteOpsMessageHandler messageHandler = null;
            try
            {
                // Compares each OperationKey with IsEqualTo under a case-insensitive invariant
                // comparison, so when several handlers share a key, the earlier one in the
                // collection wins. When no key matches, the result is null.
                messageHandler = remoteOpsMessageHandlers.FirstOrDefault(a => a.OperationKey.IsEqualTo(operation, StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception ex)
            {
                // A failing lookup is logged and also yields null, so it looks to callers exactly
                // like having no handler.
                this.Log().Error(ex, $"Failed to get message handler for operation '{operation}'.");
            }
            if (showDebugInfo) { };
            return messageHandler;
        }

        #endregion Private Methods
    }
}
