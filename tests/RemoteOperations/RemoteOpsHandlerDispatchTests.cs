/*
 * Checks that subscribing to each of four vehicle update operations hands the service the app
 * handler for that operation. A DispatchProxy fake stands in for the service and records the first
 * argument of every call. A second fake answers every feature call with true. The recorded
 * handlers are then compared in subscription order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.Services.RemoteOperations;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Services;
using DalleVik.RemoteOperations.Services.Platforms;
using Xunit;
using Ops = DalleVik.RemoteOperations.Services.Platforms.TcuSubscriptionArgs.TcuSubscriptionOperations;

namespace DalleVik.Tests.RemoteOperations;

public class RemoteOpsHandlerDispatchTests
{
    /// <summary>An interface whose calls all go to one function.</summary>
    public class Fake : DispatchProxy
    {
        /// <summary>
        /// Receives every intercepted call; Of sets it right after the proxy is created, so it is
        /// null until then.
        /// </summary>
        Func<MethodInfo, object[], object> on;
        protected override object Invoke(MethodInfo method, object[] args) => on(method, args);
        public static T Of<T>(Func<MethodInfo, object[], object> on)
        {
            // Create returns a generated type that derives from Fake and implements T, so the cast
            // goes through object to reach the field.
            var fake = Create<T, Fake>();
            ((Fake)(object)fake).on = on;
            return fake;
        }
    }

    /// <summary>Each vehicle update the app subscribes to is handed to the app's handler for that operation.</summary>
    [Fact]
    public async Task EachOperationIsSubscribedWithItsHandler()
    {
        var subscribed = new List<TcuSubscriptionArgs>();
        var operations = Fake.Of<IRemoteOperationsService>((m, a) =>
        {
            // Every call on the fake lands here, so subscriptions are kept in call order, each
            // taken from the call's first argument.
            subscribed.Add((TcuSubscriptionArgs)a[0]);
            return Task.CompletedTask;
        });
        var handlers = new IRemoteOpsMessageHandler[]
        {
            new AlertNotificationHandler(null, null, null), new VehicleCommandUpdateHandler(null, null, null),
            new VehicleCommandEligibilityHandler(null, null), new VehicleTelemetryHandler(null, null, null),
        };
        var service = new RemoteSubscriptionsService(operations, handlers, null, Fake.Of<IFeatureService>((m, a) => true), null, null);

        foreach (var op in new[] { Ops.Alerts, Ops.RemoteCommandUpdates, Ops.RemoteCommandEligibility, Ops.Telemetry })
            await service.SubscribeToVehicleUpdates(op, new[] { "VIN1" }, null);

        // Assert.Equal compares the two sequences element by element, so the handler order must
        // match the loop's operation order. A subscription with no handler yields null and fails
        // the comparison.
        Assert.Equal(new[] { typeof(AlertNotificationHandler), typeof(VehicleCommandUpdateHandler), typeof(VehicleCommandEligibilityHandler), typeof(VehicleTelemetryHandler) },
            subscribed.Select(s => s.OperationMessageHandler?.GetType()));
    }
}
