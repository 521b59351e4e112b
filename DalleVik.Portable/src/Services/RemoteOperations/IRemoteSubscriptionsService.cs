using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.Portable.Services.RemoteOperations
{
    /// <summary>
    /// Service that supports remote operations subscription functionality.
    /// </summary>
    public interface IRemoteSubscriptionsService
    {
        /// <summary>
        /// Gets a value indicating whether this service successfully retrieved the MQTT subscription and sender tables.
        /// </summary>
        /// <remarks>
        /// This value is true if all of the necessary data has been successfully retrieved and the external
        /// service (i.e. the <see cref="CcdSubscriptionService"/> on iOS) is up and able to handle subscriptions.
        /// </remarks>
        bool IsInitialized { get; }

        /// <summary>
        /// Initializes this service by retrieving the MQTT subscription and sender tables.
        /// </summary>
        /// <returns>A task that represents the asynchronous initialization operation.</returns>
        Task Initialize();

        /// <summary>
        /// Subscribes to subscription updates for the specified vehicles.
        /// </summary>
        /// <param name="operation">The operations in which to subscribe.</param>
        /// <param name="vins">The vehicle VINs.</param>
        /// <param name="onMessageReceived">Delegate to invoke when a message is received.</param>
        /// <returns>A task that represents the asynchronous subscription operation.</returns>
        Task SubscribeToVehicleUpdates(TcuSubscriptionArgs.TcuSubscriptionOperations operation, IEnumerable<string> vins, System.Action<RemoteOpsMessageReceivedArgs> onMessageReceived);

        /// <summary>
        /// Unsubscribes from subscription updates for the specified vehicles.
        /// </summary>
        /// <param name="operations">The TCU operations to unsubscribe from.</param>
        /// <param name="vins">The vehicle VINs.</param>
        /// <returns>A task that represents the asynchronous unsubscription operation.</returns>
        Task UnsubscribeFromVehicleUpdates(TcuSubscriptionArgs.TcuSubscriptionOperations operations, IEnumerable<string> vins);
    }
}
