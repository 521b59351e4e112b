/*
 * Keeps a list of TCU subscription arguments in step with topic subscriptions on an AWS4
 * connection, and turns received contracts into update objects. The add and remove calls keep only
 * TcuSubscriptionArgs, flatten their topics into one connection call and update
 * currentSubscriptions; a failed subscribe rolls the list back and rethrows. On a message,
 * NotifySubscriptionsOfMessage passes the list and a type switch over the message's ResponseDto to
 * the base class, and each Prepare helper appends its update to the message's
 * AdditionalProperties. ParseRemoteOpsUpdate runs the same helpers on a contract without a message
 * and returns the updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.RemoteOperations.AWS;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;

namespace DalleVik.RemoteOperations.Services.Platforms;

public class TcuSubscriptionService : RemoteOpsSubscriptionServiceBase, IAws4SupportedSubscriptionService
{
    private readonly IAws4RemoteOpsConnection aws4Connection;
    protected override bool showDebugInfo => false;

    /// <summary>
    /// Arguments whose topics are subscribed; the subscribe path adds to it and rolls it back on
    /// failure.
    /// </summary>
    protected List<TcuSubscriptionArgs> currentSubscriptions = new List<TcuSubscriptionArgs>();

    public TcuSubscriptionService(IAws4RemoteOpsConnection aws4RemoteOpsConnection)
    {
        this.aws4Connection = aws4RemoteOpsConnection;
    }
    
    /// <summary>
    /// Handles only command-update and eligibility contracts; any other contract gives an empty
    /// list, and no message args are passed, so nothing is attached to a message.
    /// </summary>
    public IEnumerable<IRemoteOpsAdditionalProp> ParseRemoteOpsUpdate(IVehicleRemoteOpsContract remoteOpsUpdate)
    {
        var updatedList = new List<ITcuCommandUpdate>();

        if (remoteOpsUpdate is VehicleCommandUpdateContract vcuc)
        {
            var update = PrepareVehicleCommandUpdate(vcuc);
            if (update != null)
                updatedList.Add(update);
        }
        else if (remoteOpsUpdate is VehicleCommandEligibilityContract vcec)
        {
            var updates = PrepareVehicleCommandEligibilityUpdate(vcec);
            if (updates != null && updates.Any())
                updatedList.AddRange(updates);
        }
        
        return updatedList;
    }

    public async Task AddSubscription(IRemoteOpsSubscriptionArgs subscriptionArgs)
    {
        if (subscriptionArgs is TcuSubscriptionArgs tcuArgs)
            await SubscribeToTopics(new List<TcuSubscriptionArgs>() { tcuArgs });
    }

    public async Task AddSubscriptions(IEnumerable<IRemoteOpsSubscriptionArgs> subscriptionArgs)
    {
        await SubscribeToTopics(subscriptionArgs.OfType<TcuSubscriptionArgs>());
    }

    public async Task RemoveSubscription(IRemoteOpsSubscriptionArgs subscriptionArgs)
    {
        if (subscriptionArgs is TcuSubscriptionArgs tcuArgs)
            await UnsubscribeFromTopics(new List<TcuSubscriptionArgs>() { tcuArgs });
    }

    public async Task RemoveSubscriptions(IEnumerable<IRemoteOpsSubscriptionArgs> subscriptionArgs)
    {
        await UnsubscribeFromTopics(subscriptionArgs.OfType<TcuSubscriptionArgs>());
    }

    public void NotifySubscriptionsOfMessage(RemoteOpsMessageReceivedArgs args)
    {
        // Picks a Prepare helper by the runtime type of the deserialized DTO; a DTO of another
        // type, or none, adds nothing to the message.
        Action<RemoteOpsMessageReceivedArgs> messageReceivedAction = (a) =>
        {
            if (a.ResponseDto is VehicleCommandUpdateContract vcuc)
            {
                PrepareVehicleCommandUpdate(vcuc, args);
            }
            else if (a.ResponseDto is VehicleCommandEligibilityContract vcec)
            {
                PrepareVehicleCommandEligibilityUpdate(vcec, args);
            }
            else if (a.ResponseDto is TelemetryUpdateContract tuc)
            {
                PrepareVehicleTelemetryUpdate(tuc, args);
            }
            else if (a.ResponseDto is AlertNotificationContract anc)
            {
                PrepareAlertNotification(anc, args);
            }
        };
        
        HandleSubscriptionMessageReceived(currentSubscriptions, args, messageReceivedAction);
    }

    private async Task SubscribeToTopics(IEnumerable<TcuSubscriptionArgs> subscriptionArgs)
    {
        if (subscriptionArgs != null)
        {
            // Arguments are added to the list before the connection call, so a message sent as
            // soon as a topic is subscribed finds them. They are taken out again if the call fails.
            currentSubscriptions.AddRange(subscriptionArgs);
        
            // Topics from all arguments go into one connection call; for example, two arguments
            // with two and three topics give five topic strings.
            var topics = subscriptionArgs.SelectMany(a => a.Topics).ToList();

            if (topics.Any())
            {
                try
                {
                    // The connection answers a topic it could not subscribe with the exception.
                    var failed = (await aws4Connection.SubscribeToTopics(topics.Select(a => a.Topic))).Values.FirstOrDefault(r => r.Exception != null);
                    // Only the first failing result is rethrown; the other results are not
                    // inspected.
                    if (failed != null)
                        throw failed.Exception;
                }
                catch (Exception)
                {
                    // Undoes the AddRange above; Remove drops the first equal entry per argument,
                    // and throw; keeps the original stack trace.
                    foreach (var args in subscriptionArgs)
                        currentSubscriptions.Remove(args);
                    throw;
                }
            }
        }
    }

    private async Task UnsubscribeFromTopics(IEnumerable<TcuSubscriptionArgs> unsubscriptionArgs)
    {
        if (unsubscriptionArgs != null)
        {
            // Empty or null input makes no connection call and leaves currentSubscriptions
            // unchanged.
            var topics = unsubscriptionArgs.SelectMany(a => a.Topics).ToList();

            if (topics.Any())
            {
                try
                {
                    await aws4Connection.UnsubscribeFromTopics(topics.Select(a => a.Topic));
                    // Always remove topic subscriptions from our active subscription list
                    RemoveTopicFromSubscriptions(currentSubscriptions, topics.Select(a => a.Topic));
                }
                catch (Exception)
                {
                }
            }
        }
    }
    
    private ITcuCommandUpdate PrepareVehicleCommandUpdate(VehicleCommandUpdateContract commandUpdateResponse, RemoteOpsMessageReceivedArgs args = null)
    {
        ITcuCommandUpdate result = null;
        
        // Code is compared as an int, so only codes cast from a VehicleCommandCodes member handled
        // here build an update; the rest are logged and give null.
        switch (commandUpdateResponse.Code)
        {
            case (int)VehicleCommandCodes.RemoteWake:
                result = new RemoteWakeUpdate(commandUpdateResponse);
                break;
            default:
                // The D4 format pads the code to four digits, so a code of 7 prints as '0007'.
                Console.WriteLine($"WARNING: {this}.{nameof(PrepareVehicleCommandUpdate)}(): VehicleCommandUpdateContract.Code value of '{commandUpdateResponse.Code:D4}' is not yet supported!  (Vin='{commandUpdateResponse.Vin}')");
                break;
        }

        if (args != null && result != null)
            args.AdditionalProperties.Add(result);

        return result;
    }
    
    private IEnumerable<ITcuCommandUpdate> PrepareVehicleCommandEligibilityUpdate(VehicleCommandEligibilityContract commandEligibilityResponse, RemoteOpsMessageReceivedArgs args = null)
    {
        var updates = new List<ITcuCommandUpdate>();
        // A null response, a null eligibility list or an empty one all give an empty list.
        if (commandEligibilityResponse?.CodeEligibilities?.Any() != true)
            return updates;
        
        foreach (var codeEligibility in commandEligibilityResponse.CodeEligibilities)
        {
            var vin = commandEligibilityResponse.Vin;
            
            // The parsed code is not used further; the first code that does not parse ends the
            // loop, keeping the updates built before it.
            if (!Enum.TryParse<VehicleCommandCodes>(codeEligibility.Code, out var commandCode))
            {
                return updates;
            }
            
            var update = new CommandEligibilityUpdate(vin, codeEligibility);
            updates.Add(update);
            
            if (args != null)
                args.AdditionalProperties.Add(update);
        }

        return updates;
    }
    
    private ITcuCommandUpdate PrepareVehicleTelemetryUpdate(TelemetryUpdateContract commandUpdateResponse, RemoteOpsMessageReceivedArgs args = null)
    {
        // Telemetry always yields an update, so unlike the command path no null check is needed
        // before attaching it.
        ITcuCommandUpdate result = new TelemetryUpdate(commandUpdateResponse);

        if (args != null)
            args.AdditionalProperties.Add(result);

        return result;
    }

    private AlertNotification PrepareAlertNotification(AlertNotificationContract alertNotificationResponse, RemoteOpsMessageReceivedArgs args = null)
    {
        AlertNotification alertUpdate = new AlertNotification(alertNotificationResponse);

        if (args != null)
            args.AdditionalProperties.Add(alertUpdate);

        return alertUpdate;
    }
}
