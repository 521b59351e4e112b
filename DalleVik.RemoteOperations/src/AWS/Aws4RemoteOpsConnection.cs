/*
 * Manages one MQTTnet client for remote operations: connecting, topic subscriptions, publishing
 * and forwarding received messages as an event. Connect picks the configured broker URI when one
 * is set. Otherwise it builds a SigV4-signed websocket URI through the shared signer field.
 * Connect and Disconnect both go through the same mutex. Subscribe and unsubscribe report results
 * per topic rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using MQTTnet;
using MQTTnet.Adapter;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.MQTT;
using DalleVik.RemoteOperations.Threading;

namespace DalleVik.RemoteOperations.AWS
{
    /// <summary>
    /// MQTT connection to the AWS IoT broker over a SigV4-signed websocket, or to the plain broker
    /// named by <see cref="RemoteOperationsOptions.BrokerUri"/> when that is set. The user's token
    /// goes as the MQTT password.
    /// </summary>
    public class Aws4RemoteOpsConnection : IAws4RemoteOpsConnection
    {
        /// <summary>
        /// The service name used in both the credential scope and the signature.
        /// </summary>
        public const string IotService = "iotdevicegateway";

        /// <summary>
        /// A single client per instance, reused across every connect and disconnect.
        /// </summary>
        private readonly IMqttClient mqttClient = new MqttClientFactory().CreateMqttClient();
        /// <summary>
        /// Shared by all calls; GetSignedWebSocketUri overwrites its properties each time before
        /// signing.
        /// </summary>
        private readonly IMqttSigner signer = new Aws4MqttSigner();
        private readonly SafeMutex connectionMutex = new SafeMutex();
        private readonly ISupportAuthToken authToken;
        private readonly string brokerUri;

        public event EventHandler<RemoteOpsMessageReceivedArgs> OnMessageReceived;

        public IRemoteOpsConnectionOptions ConnectionOptions { get; }

        public bool IsConnected => mqttClient.IsConnected;

        public Aws4RemoteOpsConnection(ISupportAppConfig appConfig, ISupportAuthToken authToken,
            IOptions<RemoteOperationsOptions> options)
        {
            ConnectionOptions = new Aws4ConnectionOptions(appConfig);
            this.authToken = authToken;
            // An empty or null value selects the signed AWS websocket path in Connect.
            brokerUri = options.Value.BrokerUri;
            // Wraps each incoming MQTTnet message and raises OnMessageReceived synchronously, then
            // reports the handler as already complete.
            mqttClient.ApplicationMessageReceivedAsync += e =>
            {
                ManuallyFireMessageReceivedEvent(new RemoteOpsMessageReceivedArgs(e));
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// Raises <see cref="OnMessageReceived"/> as if the broker had sent the message.
        /// </summary>
        public void ManuallyFireMessageReceivedEvent(RemoteOpsMessageReceivedArgs args)
        {
            // With no subscribers, the message is dropped.
            OnMessageReceived?.Invoke(this, args);
        }

        public Task Connect() => connectionMutex.Lock(async () =>
        {
            // Checked inside the lock, so a connect that arrives after another has succeeded does
            // nothing.
            if (mqttClient.IsConnected)
                return;

            // A fresh random client ID, 32 hex digits, on every connect. The username is the
            // authorizer name, or empty. The password is the token, or null when authToken is
            // null.
            var builder = new MqttClientOptionsBuilder()
                .WithClientId(Guid.NewGuid().ToString("N"))
                .WithCredentials(ConnectionOptions.AuthorizerName ?? string.Empty, authToken?.GetAuthenticationToken());
            // A configured broker URI is used as it is, with no signing here. Otherwise the socket
            // gets a freshly signed URI, the custom authorizer header and TLS.
            if (!string.IsNullOrEmpty(brokerUri))
                builder.WithConnectionUri(brokerUri);
            else
                builder.WithWebSocketServer(o => o.WithUri(GetSignedWebSocketUri())
                        .WithRequestHeaders(new Dictionary<string, string>
                            { { "x-amz-customauthorizer-name", ConnectionOptions.AuthorizerName } }))
                    .WithTlsOptions(o => o.UseTls());

            // MQTTnet 5 answers a refusal with a result code; the callers learn of a failed
            // connection by an exception.
            var result = await mqttClient.ConnectAsync(builder.Build());
            if (result.ResultCode != MqttClientConnectResultCode.Success)
                throw new MqttConnectingFailedException($"The broker refused the connection: {result.ResultCode} {result.ReasonString}", null);
        });

        public Task Disconnect() => connectionMutex.Lock(async () =>
        {
            // Disconnecting an already closed client is skipped.
            if (mqttClient.IsConnected)
                await mqttClient.DisconnectAsync();
        });

        public async Task<IDictionary<string, RemoteOpsClientSubscribeResult>> SubscribeToTopics(IEnumerable<string> topics)
        {
            var results = new Dictionary<string, RemoteOpsClientSubscribeResult>();
            // Each topic is subscribed separately, and its exception is stored as that topic's
            // result. A duplicate topic overwrites its earlier entry.
            foreach (string topic in topics)
            {
                try
                {
                    results[topic] = new RemoteOpsClientSubscribeResult(await mqttClient.SubscribeAsync(
                        new MqttClientSubscribeOptionsBuilder().WithTopicFilter(topic).Build()));
                }
                catch (Exception ex)
                {
                    results[topic] = new RemoteOpsClientSubscribeResult(ex);
                }
            }

            return results;
        }

        public async Task<IDictionary<string, RemoteOpsClientUnsubscribeResult>> UnsubscribeFromTopics(IEnumerable<string> topics)
        {
            var results = new Dictionary<string, RemoteOpsClientUnsubscribeResult>();
            // Same per-topic handling as SubscribeToTopics.
            foreach (string topic in topics)
            {
                try
                {
                    results[topic] = new RemoteOpsClientUnsubscribeResult(await mqttClient.UnsubscribeAsync(
                        new MqttClientUnsubscribeOptionsBuilder().WithTopicFilter(topic).Build()));
                }
                catch (Exception ex)
                {
                    results[topic] = new RemoteOpsClientUnsubscribeResult(ex);
                }
            }

            return results;
        }

        public Task<MqttClientPublishResult> PublishMessage(string topic, string message)
        {
            // Returns MQTTnet's publish task directly, without the mutex or a connection check.
            return mqttClient.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(topic).WithPayload(message).Build());
        }

        /// <summary>
        /// wss://{Host}/mqtt with the SigV4 query authentication (X-Amz-* parameters) for the IoT
        /// device gateway.
        /// </summary>
        protected string GetSignedWebSocketUri()
        {
            var options = ConnectionOptions;
            // The basic ISO form yyyyMMddTHHmmssZ in UTC; its first eight characters give the date
            // for the scope.
            string amzDate = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            // These must be set before ComputeSignature, which reads them.
            signer.EndpointUri = new Uri($"wss://{options.Host}/mqtt");
            signer.HttpMethod = "GET";
            signer.Service = IotService;
            signer.Region = options.Region;
            // Escaping turns the slashes into %2F, as the signer expects encoded query values.
            string credential = Uri.EscapeDataString(
                $"{options.AccessKey}/{amzDate.Substring(0, 8)}/{options.Region}/{IotService}/aws4_request");
            // The parameters are already in sorted key order. Only the host header is signed.
            string query = $"X-Amz-Algorithm={Aws4MqttSigner.Algorithm}&X-Amz-Credential={credential}" +
                $"&X-Amz-Date={amzDate}&X-Amz-SignedHeaders=host";
            string signature = signer.ComputeSignature(
                new Dictionary<string, string> { { "host", options.Host } }, query, options);
            // The signature is appended after signing, since it cannot be part of the query it
            // signs.
            return $"{signer.EndpointUri}?{query}&X-Amz-Signature={signature}";
        }
    }
}
