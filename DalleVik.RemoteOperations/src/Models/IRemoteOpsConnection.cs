/*
 * Declares an MQTT connection that can connect and disconnect, subscribe to and unsubscribe from
 * topics with string-keyed results, and publish string messages returning the MQTTnet publish
 * result. It also raises an event for each received message.
 */
using MQTTnet;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.RemoteOperations.Models
{
    public interface IRemoteOpsConnection
    {
        event EventHandler<RemoteOpsMessageReceivedArgs> OnMessageReceived;

        IRemoteOpsConnectionOptions ConnectionOptions { get; }

        bool IsConnected { get; }

        Task Connect();

        Task Disconnect();

        Task<IDictionary<string, RemoteOpsClientSubscribeResult>> SubscribeToTopics(IEnumerable<string> topics);

        Task<IDictionary<string, RemoteOpsClientUnsubscribeResult>> UnsubscribeFromTopics(IEnumerable<string> topics);

        Task<MqttClientPublishResult> PublishMessage(string topic, string message);
    }
}
