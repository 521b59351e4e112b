using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.RemoteOperations;
using DalleVik.RemoteOperations.Hosting;
using DalleVik.RemoteOperations.Http.Clients;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace DalleVik.Tests.RemoteOperations;

/// <summary>The app's side of DalleVik.RemoteOperations: signed-in user, environment, message handler; plus a broker on 127.0.0.1.</summary>
static class RemoteOpsTestHost
{
    public class User(bool signedIn, string token) : ISupportAuthToken
    {
        /// <summary>
        /// Declared only to satisfy the interface; nothing here raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsUserAuthenticated => signedIn;
        public string GetAuthenticationToken() => token;
    }

    public class AppConfig : ISupportAppConfig
    {
        public string EnvironmentName => "Dev";
    }

    public class Handler : IRemoteOpsMessageHandler
    {
        /// <summary>
        /// BlockingCollection lets a test thread wait in Take until the host's receive path adds a
        /// message; each message is stored with the subscription args it arrived under.
        /// </summary>
        public readonly BlockingCollection<(RemoteOpsMessageReceivedArgs Message, IRemoteOpsSubscriptionArgs Subscription)> Received = new();
        public string OperationKey => "Test";
        public Task ProcessMessage<T>(RemoteOpsMessageReceivedArgs message, T subscriptionArgs) where T : IRemoteOpsSubscriptionArgs
        {
            Received.Add((message, subscriptionArgs));
            return Task.CompletedTask;
        }
        public Task ProcessCommandUpdate(IEnumerable<ITcuCommandUpdate> commandUpdates) => Task.CompletedTask;
        public Task ProcessCommandUpdate(ITcuCommandUpdate commandUpdate) => Task.CompletedTask;
    }

    public static int FreePort()
    {
        // Port 0 makes the OS choose an unused port; the listener stops at once, so that number
        // can be handed to the broker.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>MQTTnet broker on 127.0.0.1 that lets in only clients whose password is <paramref name="acceptedToken"/>.</summary>
    public static async Task<MqttServer> StartBroker(int port, string acceptedToken, Action onConnecting = null)
    {
        var server = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder()
            .WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
            .WithDefaultEndpointBoundIPV6Address(IPAddress.None).WithDefaultEndpointPort(port).Build());
        server.ValidatingConnectionAsync += e =>
        {
            // Runs on each connection attempt before the password check, so a test can count
            // attempts, rejected ones included.
            onConnecting?.Invoke();
            // The comparison is ordinal. Any other password gets NotAuthorized, and the client's
            // connection is refused.
            if (e.Password != acceptedToken)
                e.ReasonCode = MqttConnectReasonCode.NotAuthorized;
            return Task.CompletedTask;
        };
        await server.StartAsync();
        return server;
    }

    /// <summary>The host as the app wires it through RemoteOperationsProvider, pointed at the given broker.</summary>
    public static async Task<IHost> StartHost(User user, string brokerUri, IRemoteOperationsHttpClient httpClient = null)
    {
        var provider = new RemoteOperationsProvider(AppContext.BaseDirectory, user, httpClient, new AppConfig());
        // Resolving IHostLifetime returns the last registration, so this replaces the host's
        // default lifetime with RemoteOperationsLifetime.
        var builder = new HostBuilder().ConfigureServices(s => s.AddSingleton<IHostLifetime, RemoteOperationsLifetime>());
        await provider.Initialize(builder);
        // Configuration sources apply in the order added. Because this one is added after
        // Initialize, its BrokerUri wins over any value an earlier source gives for the same key.
        // The colon joins section name and key.
        builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(
            new Dictionary<string, string> { [RemoteOperationsOptions.SectionName + ":BrokerUri"] = brokerUri }));
        var host = builder.Build();
        // StartAsync starts the lifetime and any hosted services, so the returned host is already
        // running and left for the caller to stop.
        await host.StartAsync();
        return host;
    }
}
