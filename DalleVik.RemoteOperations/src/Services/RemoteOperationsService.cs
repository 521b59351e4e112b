/*
 * Coordinates remote vehicle operations across a set of injected connections and subscription
 * services, and ties the connections' lifetime to the user's sign-in state. Connections are opened
 * when the user is authenticated, either in the constructor, lazily on a subscribe, or when the
 * auth token reports a sign-in, and they are closed again on sign-out. Messages arriving on any
 * connection are fanned out to every subscription service. Status and eligibility queries go
 * through the HTTP client, and the returned contracts are parsed by the provider service chosen
 * from the first argument's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;
using System.ComponentModel;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Http.Clients;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.RemoteOperations.Services
{
    public class RemoteOperationsService : IRemoteOperationsService
    {
        /// <summary>
        /// Options value read once from IOptions at construction.
        /// </summary>
        private readonly RemoteOperationsOptions options;
        private readonly IRemoteOperationsHttpClient remoteOperationsHttpClient;
        private readonly ISupportAuthToken authToken;
        /// <summary>
        /// Set only after a pass in which every Connect call succeeded, and cleared by
        /// DisposeConnections; SubscribeToOperations checks it to decide whether to connect lazily.
        /// </summary>
        protected bool areConnectionsInitialized = false;
        /// <summary>
        /// Last sign-in state this service acted on; the auth handler compares it with the token's
        /// current value to tell a real sign-in or sign-out from a repeat notification.
        /// </summary>
        protected bool isUserAuthenticated = false;

        /// <summary>
        /// Gates the debug trace messages; it is only assigned here, so that output stays off
        /// unless this value is changed.
        /// </summary>
        private bool showDebugInfo = false;

        /// <summary>
        /// Connections opened and closed as a group; the constructor fills it from the injected
        /// sequence, and derived classes may replace it.
        /// </summary>
        public List<IRemoteOpsConnection> RemoteConnections { get; protected set; }
            = new List<IRemoteOpsConnection>();
        /// <summary>
        /// Provider services that receive every incoming message and are looked up by their
        /// concrete type in FindProviderService.
        /// </summary>
        public List<IRemoteOpsSubscriptionService> SubscriptionServices { get; protected set; }
            = new List<IRemoteOpsSubscriptionService>();

        /// <summary>
        /// Null or empty injected sequences leave the lists empty instead of failing.
        /// </summary>
        public RemoteOperationsService(IOptions<RemoteOperationsOptions> serviceOptions,
            IEnumerable<IRemoteOpsConnection> remoteOpsConnections,
            IRemoteOperationsHttpClient remoteOperationsHttpClient,
            IEnumerable<IRemoteOpsSubscriptionService> remoteOpsSubscriptionServices,
            ISupportAuthToken authToken)
        {
            options = serviceOptions.Value;
            this.remoteOperationsHttpClient = remoteOperationsHttpClient;
            this.authToken = authToken;

            if (remoteOpsConnections?.Any() ?? false)
                RemoteConnections.AddRange(remoteOpsConnections);
            if (remoteOpsSubscriptionServices?.Any() ?? false)
                SubscriptionServices.AddRange(remoteOpsSubscriptionServices);

            // Captures the starting sign-in state before the change handler is attached, so the
            // handler has a baseline to compare against.
            isUserAuthenticated = this.authToken.IsUserAuthenticated;
            authToken.PropertyChanged += Handle_AuthTokenOnPropertyChanged;
            // Blocks the constructor until the first connect pass finishes; Task.Run moves that
            // pass onto the thread pool, so its awaits do not resume on the caller's context.
            if (isUserAuthenticated)
                Task.Run(() => InitializeConnections()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Does nothing once an earlier pass fully succeeded; otherwise it tries every connection
        /// again, including ones that had already connected.
        /// </summary>
        protected async Task InitializeConnections()
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Connecting remote " +
                    $"operations connections.");
            if (!areConnectionsInitialized)
            {
                // This local flag shadows the field: it starts true, any failed Connect clears it,
                // and the field is written only after the loop. For example, with three
                // connections where the second throws, all three are still attempted, and the
                // field stays false so the next call retries them all.
                bool areConnectionsInitialized = true;
                foreach (IRemoteOpsConnection connection in RemoteConnections)
                {
                    // Removing before adding keeps a retry pass from attaching the handler twice,
                    // which would forward each message twice.
                    connection.OnMessageReceived -=
                        Handle_RemoteConnectionOnMessageReceived;
                    connection.OnMessageReceived +=
                        Handle_RemoteConnectionOnMessageReceived;
                    try
                    {
                        await connection.Connect();
                    }
                    catch (Exception ex)
                    {
                        // A failed connection is logged and skipped, so the remaining ones can
                        // still connect.
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                        areConnectionsInitialized = false;
                    }
                }

                this.areConnectionsInitialized = areConnectionsInitialized;
            }
        }

        /// <summary>
        /// Detaches the handler before disconnecting, so nothing is forwarded from a connection
        /// being closed; a failing Disconnect is logged and the loop carries on.
        /// </summary>
        protected async Task DisposeConnections()
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Connecting remote " +
                    $"operations connections.");
            foreach (IRemoteOpsConnection connection in RemoteConnections)
            {
                connection.OnMessageReceived -=
                    Handle_RemoteConnectionOnMessageReceived;
                try
                {
                    await connection.Disconnect();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }

            // Cleared even when some disconnects failed, so the next sign-in or subscribe runs a
            // full connect pass.
            areConnectionsInitialized = false;
        }

        /// <summary>
        /// Wraps the single argument in a one-element list and copies the batch result into a fresh
        /// list, so the caller always gets a non-null list.
        /// </summary>
        public async Task<IEnumerable<IRemoteOpsAdditionalProp>>
            GetStatusOfOperations(IRemoteOpsCommandCodeArgs args)
        {
            var result = new List<IRemoteOpsAdditionalProp>();
            IEnumerable<IRemoteOpsAdditionalProp> statusResults =
                await GetStatusOfOperations(new List<IRemoteOpsCommandCodeArgs>() { args });
            if (statusResults?.Any() ?? false)
                result.AddRange(statusResults);

            return result;
        }

        public async Task<IEnumerable<IRemoteOpsAdditionalProp>>
            GetStatusOfOperations(IEnumerable<IRemoteOpsCommandCodeArgs> args)
        {
            var result = new List<IRemoteOpsAdditionalProp>();

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Getting status of " +
                    $"remote operation commands {string.Join(", ", args)}.");

            // An empty sequence returns the empty list before any HTTP call is made.
            if (!args?.Any() ?? false)
                return result;

            try
            {
                // Assume a single provider service is handling the subscriptions
                // and single connection factory is handling the connection.
                IRemoteOpsSubscriptionService? subService =
                    FindProviderService(args.FirstOrDefault());

                // The provider above is chosen from the first argument alone, so every returned
                // status is parsed by that one service, whatever the other arguments' types are.
                IEnumerable<VehicleCommandUpdateContract> statuses =
                    await remoteOperationsHttpClient.GetRemoteOperationsStatuses(args);

                // Remove duplicate updates of a same vehicle command
                IEnumerable<VehicleCommandUpdateContract> updateStatuses =
                    statuses.OrderBy(a => a.Vin)
                        .ThenBy(a => a.Code)
                        .ThenByDescending(a => a.CreationDate);

                // The ordering groups updates by Vin and Code with the newest CreationDate first.
                // Example: two updates for the same Vin and code 7 arrive as newer then older. The
                // newer one is parsed, and if its parsed items include an ITcuCommandUpdate with
                // CommandCode 7, the older one is skipped.
                foreach (VehicleCommandUpdateContract commandUpdate in updateStatuses)
                {
                    // Ignore duplicates of same causes
                    if (result.Any(a => a.Vin.Equals(commandUpdate.Vin,
                        StringComparison.InvariantCultureIgnoreCase)
                        && a is ITcuCommandUpdate
                        && (int)((ITcuCommandUpdate)a).CommandCode
                            == commandUpdate.Code))
                        continue;

                    // Parse into a generic command model that all providers understand.
                    IEnumerable<IRemoteOpsAdditionalProp> activeServiceUpdates =
                        subService?.ParseRemoteOpsUpdate(commandUpdate);
                    if (showDebugInfo)
                        System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Real-time " +
                            $"updates of {activeServiceUpdates?.Count() ?? 0} " +
                            $"operations, added to result {result?.Count ?? 0}, " +
                            $"result type {result?.FirstOrDefault()?.GetType().FullName}, " + 
                            $"vin {commandUpdate?.Vin}, service {subService.GetType().Name}.");

                    // When no provider was found, the parsed sequence is null and AddRange throws;
                    // the catch below then returns only what had been gathered before that point.
                    result.AddRange(activeServiceUpdates);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the HTTP call or the parsing is written to the console and
                // swallowed, so callers get a partial or empty list instead of an exception.
                Console.WriteLine(ex);
            }

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Result of command status " +
                    $"additional props count: {result?.Count ?? 0}, {result?.FirstOrDefault()?.GetType().FullName}.");

            return result;
        }

        /// <summary>
        /// Uses the same wrapping and copying as the single-argument status query.
        /// </summary>
        public async Task<IEnumerable<IRemoteOpsAdditionalProp>>
            GetEligibilityOfOperations(IRemoteOpsCommandCodeArgs args)
        {
            var result = new List<IRemoteOpsAdditionalProp>();
            IEnumerable<IRemoteOpsAdditionalProp> statusResults =
                await GetEligibilityOfOperations(new List<IRemoteOpsCommandCodeArgs>() { args });
            if (statusResults?.Any() ?? false)
                result.AddRange(statusResults);

            return result;
        }

        public async Task<IEnumerable<IRemoteOpsAdditionalProp>>
            GetEligibilityOfOperations(IEnumerable<IRemoteOpsCommandCodeArgs> args)
        {
            // Unlike the status query, this has no empty check and no duplicate filtering; every
            // eligibility contract returned is parsed and appended in the order it was received.
            var result = new List<IRemoteOpsAdditionalProp>();
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Getting eligibilities of " +
                    $"remote operation commands {string.Join(" , ", args)}.");

            try
            {
                // Assume a single provider service is handling the subscriptions
                // and single connection factory is handling the connection.
                IRemoteOpsSubscriptionService? subService = FindProviderService(args.FirstOrDefault());

                // The provider comes from the first argument only; with an empty sequence,
                // FirstOrDefault gives null, which matches no provider type.
                IEnumerable<VehicleCommandEligibilityContract> eligibilities =
                    await remoteOperationsHttpClient.GetRemoteOperationsEligibilities(args);
                foreach (var commandEligibility in eligibilities)
                {
                    // Parse into a generic command model that all providers understand.
                    IEnumerable<IRemoteOpsAdditionalProp> activeServiceUpdates =
                        subService?.ParseRemoteOpsUpdate(commandEligibility);

                    result.AddRange(activeServiceUpdates);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged to the console, and the items collected so far are returned.
                Console.WriteLine(ex);
            }

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Eligibilities of remote " +
                    $"operation commands returns {result.Count()}.");

            return result;
        }

        /// <summary>
        /// Delegates to the batch form with a one-element list.
        /// </summary>
        public async Task SubscribeToOperations(IRemoteOpsSubscriptionArgs subscription)
        {
            await SubscribeToOperations(new List<IRemoteOpsSubscriptionArgs>() { subscription });
        }

        public async Task SubscribeToOperations(IEnumerable<IRemoteOpsSubscriptionArgs> subscriptions)
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Subscribing to remote " +
                    $"operations.");

            try
            {
                // An empty sequence returns before any connection work is done.
                if (!subscriptions?.Any() ?? false)
                    return;

                // Connects lazily for a signed-in user whose earlier connect pass failed or never
                // ran; for a signed-out user, subscriptions are still handed to the providers
                // without connecting.
                if (!areConnectionsInitialized && isUserAuthenticated)
                    await InitializeConnections();

                // Collect the subscriptions according to their provider type.
                var subscriptionsByService = new Dictionary<IRemoteOpsSubscriptionService,
                    List<IRemoteOpsSubscriptionArgs>>();
                // Groups requests by provider so each service gets one AddSubscriptions call;
                // requests that match no provider are dropped without notice.
                foreach (IRemoteOpsSubscriptionArgs subscription in subscriptions)
                {
                    IRemoteOpsSubscriptionService subscriptionService =
                        FindProviderService(subscription);

                    if (subscriptionService == null)
                        continue;

                    if (subscriptionsByService.ContainsKey(subscriptionService))
                        subscriptionsByService[subscriptionService].Add(subscription);
                    else subscriptionsByService.Add(subscriptionService,
                            new List<IRemoteOpsSubscriptionArgs>() { subscription });
                }

                // Services are awaited one after another; an exception from one skips the rest and
                // is swallowed by the catch.
                foreach (IRemoteOpsSubscriptionService withSubscription in subscriptionsByService.Keys)
                {
                    List<IRemoteOpsSubscriptionArgs> setOfSubscriptions =
                        subscriptionsByService[withSubscription];
                    if (showDebugInfo)
                        System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Adding " +
                            $"{setOfSubscriptions.Count} remote operations subscriptions.");
                    await withSubscription.AddSubscriptions(setOfSubscriptions);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public async Task UnsubscribeFromOperations(IRemoteOpsSubscriptionArgs subscription)
        {
            await UnsubscribeFromOperations(new List<IRemoteOpsSubscriptionArgs>() { subscription });
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; the RemoveSubscriptions calls are not
        /// awaited, and nothing here checks for an empty sequence or touches the connections.
        /// </summary>
        public Task UnsubscribeFromOperations(IEnumerable<IRemoteOpsSubscriptionArgs> subscriptions)
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Unsubscribing from remote " +
                    $"operations.");

            try
            {
                // Collect the subscriptions according to their provider type.
                var subscriptionsByService = new Dictionary<IRemoteOpsSubscriptionService,
                    List<IRemoteOpsSubscriptionArgs>>();
                // Uses the same grouping as subscribing, and unmatched requests are skipped.
                foreach (IRemoteOpsSubscriptionArgs subscription in subscriptions)
                {
                    IRemoteOpsSubscriptionService? subscriptionService =
                        FindProviderService(subscription);

                    if (subscriptionService == null)
                        continue;

                    if (subscriptionsByService.ContainsKey(subscriptionService))
                        subscriptionsByService[subscriptionService].Add(subscription);
                    else subscriptionsByService.Add(subscriptionService,
                            new List<IRemoteOpsSubscriptionArgs>() { subscription });
                }

                foreach (IRemoteOpsSubscriptionService withSubscription in subscriptionsByService.Keys)
                {
                    List<IRemoteOpsSubscriptionArgs> setOfSubscriptions =
                        subscriptionsByService[withSubscription];
                    if (showDebugInfo)
                        System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Removing " +
                            $"{setOfSubscriptions.Count} remote operations subscriptions.");
                    withSubscription.RemoveSubscriptions(setOfSubscriptions);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and the method still reports completion.
                Console.WriteLine(ex);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Every subscription service receives every message, whichever connection raised it; each
        /// service decides what to do with the message.
        /// </summary>
        protected void Handle_RemoteConnectionOnMessageReceived(object? sender,
            RemoteOpsMessageReceivedArgs e)
        {
            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"~~[cw-rox] Notifying remote " +
                    $"operation subscriptions of received message.");

            foreach (IRemoteOpsSubscriptionService subscriptionService in SubscriptionServices)
            {
                subscriptionService.NotifySubscriptionsOfMessage(e);
            }
        }

        /// <summary>
        /// Declared async void so it can serve as an event handler; only changes to the
        /// IsUserAuthenticated property are acted on, matched by its name string.
        /// </summary>
        protected async void Handle_AuthTokenOnPropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsUserAuthenticated")
            {
                if (showDebugInfo)
                    System.Diagnostics.Debug.WriteLine($"Remote ops: User has {(authToken.IsUserAuthenticated ? "signed in" : "signed out")}.");

                // Nothing happens when both the stored and current states are signed out; when
                // both are signed in, neither branch below runs either.
                if (!authToken.IsUserAuthenticated && !isUserAuthenticated)
                    return;

                // A sign-out closes the connections and a sign-in opens them. The stored state is
                // updated only after the await, so it keeps the old value while that work runs.
                if (!authToken.IsUserAuthenticated && isUserAuthenticated)
                    await DisposeConnections();
                else if (authToken.IsUserAuthenticated && !isUserAuthenticated)
                    await InitializeConnections();
                isUserAuthenticated = authToken.IsUserAuthenticated;
            }
        }

        /// <summary>
        /// Only TcuSubscriptionArgs maps to a provider, which is the first TcuSubscriptionService
        /// in the list; any other type or null gives null.
        /// </summary>
        protected IRemoteOpsSubscriptionService? FindProviderService(
            IRemoteOpsSubscriptionArgs subscriptionArgs)
        {
            IRemoteOpsSubscriptionService? subscriptionService = null;
            if (subscriptionArgs is TcuSubscriptionArgs)
                subscriptionService = SubscriptionServices
                    .OfType<TcuSubscriptionService>().FirstOrDefault();

            return subscriptionService;
        }

        /// <summary>
        /// Uses the same rule for command code arguments: TcuCommandCodeArgs selects the first
        /// TcuSubscriptionService, and anything else yields null.
        /// </summary>
        protected IRemoteOpsSubscriptionService? FindProviderService(
            IRemoteOpsCommandCodeArgs commandCodeArgs)
        {
            IRemoteOpsSubscriptionService? subscriptionService = null;
            if (commandCodeArgs is TcuCommandCodeArgs)
                subscriptionService = SubscriptionServices
                    .OfType<TcuSubscriptionService>().FirstOrDefault();

            return subscriptionService;
        }
    }
}
