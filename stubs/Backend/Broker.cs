// Stand-in for the app's servers: the MQTT broker (in place of the cloud IoT broker) on which vehicle updates go out.
using System.Net;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;

namespace Backend;

sealed class Broker
{
    readonly MqttServer server;

    public Broker(int port)
    {
        var options = new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
            .WithDefaultEndpointBoundIPV6Address(IPAddress.None).WithDefaultEndpointPort(port).Build();
        server = new MqttServerFactory().CreateMqttServer(options);
    }

    public Task StartAsync() => server.StartAsync();

    public void Publish(string topic, string json) => _ = server.InjectApplicationMessage(
        new InjectedMqttApplicationMessage(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(json).Build()) { SenderClientId = "backend" });
}
