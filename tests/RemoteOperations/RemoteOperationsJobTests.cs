/*
 * Runs the remote operations service against a local MQTT broker and a loopback HTTP API. The
 * tests check that a VIN's subscriptions receive telemetry, location and command updates, and that
 * command status and eligibility come from REST queries. They also check that a refused or late
 * broker connection is retried on subscribe without delivering a message twice. Each test takes a
 * free port first, and the broker, host and listener are disposed through using. Messages are
 * injected into the broker as if a client named tcu sent them, and a Handler queues what the
 * service relays for timed takes. LoopbackRemoteOperationsApi keeps posted commands and
 * eligibilities in memory, and its Client is handed to StartHost as the
 * IRemoteOperationsHttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.RemoteOperations;
using DalleVik.RemoteOperations.AWS;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Helpers;
using DalleVik.RemoteOperations.Http.Clients;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using DalleVik.RemoteOperations.Services;
using DalleVik.RemoteOperations.Services.Platforms;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet;
using MQTTnet.Server;
using Newtonsoft.Json;
using Xunit;
using static DalleVik.Tests.RemoteOperations.RemoteOpsTestHost;
using Ops = DalleVik.RemoteOperations.Services.Platforms.TcuSubscriptionArgs.TcuSubscriptionOperations;

namespace DalleVik.Tests.RemoteOperations;

/// <summary>
/// Shares the backend vehicle tests' collection so these tests do not run alongside them; the last
/// test here starts that backend.
/// </summary>
[Collection(nameof(DalleVik.Tests.Backend.BackendVehiclesJobTests))]
public class RemoteOperationsJobTests
{
    /// <summary>
    /// A 17-character VIN used in every topic, payload and query below.
    /// </summary>
    const string Vin = "1ABCD23EF4G567890";

    [Fact]
    public async Task SubscribedVehicleReceivesTelemetryLocationAndCommandUpdatesFromBroker()
    {
        int port = FreePort();
        // The host's user carries the same token the broker is started with, so the connection
        // made at start-up succeeds, as the assertion below checks.
        using var broker = await StartBroker(port, "user-token");
        using var host = await StartHost(new User(true, "user-token"), $"tcp://127.0.0.1:{port}");
        var service = host.Services.GetRequiredService<IRemoteOperationsService>();
        Assert.True(service.RemoteConnections.Single().IsConnected);

        var handler = new Handler();
        // One TcuSubscriptionArgs per operation, all with the one VIN and one handler, so the
        // three messages below land in the same queue.
        await service.SubscribeToOperations(new[] { Ops.Telemetry, Ops.Location, Ops.RemoteCommandUpdates }
            .Select(op => new TcuSubscriptionArgs(op, new[] { Vin }, handler)));

        // Every injected message names tcu as its sender client.
        async Task Publish(string topic, string json) => await broker.InjectApplicationMessage(
            new InjectedMqttApplicationMessage(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(json).Build())
            { SenderClientId = "tcu" });
        // Each operation has its own topic suffix under vin/{Vin}; location goes out as raw JSON,
        // while telemetry and command updates use payloads built by TcuOperationMessages.
        await Publish($"vin/{Vin}/tel", TcuOperationMessages.GetForTelemetryUpdatesOnVin(Vin, "BatteryVoltage", 12.5));
        await Publish($"vin/{Vin}/loc", "{\"lat\":44.98,\"lon\":-93.27,\"alt\":260,\"bear\":90,\"ts\":1700000000}");
        await Publish($"vin/{Vin}/rc/upd", TcuOperationMessages.GetForRemoteCommandUpdatesOnVin(Vin));

        // Three takes, each failing the test if nothing arrives within ten seconds. Keying by
        // subscription operation makes arrival order irrelevant, and ToDictionary throws if two
        // messages came through the same operation.
        var received = Enumerable.Range(0, 3).Select(_ =>
        {
            Assert.True(handler.Received.TryTake(out var item, TimeSpan.FromSeconds(10)), "message not delivered");
            return item;
        }).ToDictionary(r => ((TcuSubscriptionArgs)r.Subscription).SubscriptionOperation);

        // Every subscription must be able to parse the VIN back out of the message it delivered.
        Assert.All(received.Values, r => Assert.Equal(Vin, ((TcuSubscriptionArgs)r.Subscription).ParseVehicleVinFromMessage(r.Message)));
        // Telemetry and command updates arrive as the single entry of AdditionalProperties, while
        // location arrives as the ResponseDto.
        var telemetry = Assert.IsType<TelemetryUpdate>(received[Ops.Telemetry].Message.AdditionalProperties.Single());
        Assert.Equal(("BatteryVoltage", 12.5, Vin), (telemetry.GaugeName, telemetry.GaugeValue, telemetry.Vin));
        var location = Assert.IsType<LocationUpdateContract>(received[Ops.Location].Message.ResponseDto);
        Assert.Equal((44.98, -93.27), (location.Lat, location.Lon));
        var wake = Assert.IsType<RemoteWakeUpdate>(received[Ops.RemoteCommandUpdates].Message.AdditionalProperties.Single());
        Assert.Equal((RemoteWakeStates.Awake, RemoteWakeStateModifiers.Full, Vin), (wake.State, wake.StateModifier, wake.Vin));
    }

    [Fact]
    public async Task StatusAndEligibilityOfCommandsComeFromTheRestApi()
    {
        int port = FreePort();
        string baseUrl = $"http://127.0.0.1:{port}";
        // The fake API listens on the free port; the same HttpClient seeds it below and is later
        // wrapped by the Client given to the host.
        using var api = new LoopbackRemoteOperationsApi(baseUrl);
        using var http = new HttpClient { BaseAddress = new Uri(baseUrl) };
        // What the vehicle backend holds: two wake commands (the newer one succeeded), a location
        // security command, and the wake command's eligibility.
        var now = DateTime.UtcNow;
        var commands = new[]
        {
            new VehicleCommandUpdateContract { Id = "1", Vin = Vin, Code = 23, Status = "Processing", CreationDate = now.AddMinutes(-2) },
            new VehicleCommandUpdateContract { Id = "2", Vin = Vin, Code = 23, Status = "Success", FailureReason = "LowBattery", CreationDate = now },
            new VehicleCommandUpdateContract { Id = "3", Vin = Vin, Code = 4001, Status = "Success", CreationDate = now },
        };
        (await http.PostAsync("/api/v2/remote-operations", Json(commands))).EnsureSuccessStatusCode();
        // Posted to /api/v1/eligibility/{Vin}, the same path the Client reads, so this body is
        // served back unchanged.
        var threshold = now.AddHours(1);
        (await http.PostAsync($"/api/v1/eligibility/{Vin}", Json(new VehicleCommandEligibilityContract
        {
            Vin = Vin,
            CodeEligibilities = { new CodeEligibilityContract { Code = "23", IsEligible = false,
                IneligibleReasons = { new CodeIneligibleReasonContract { Key = "LastExecutionDate", ThresholdDate = threshold } } } }
        }))).EnsureSuccessStatusCode();

        // The user is signed out with no token, and the broker address points at port 1, so the
        // status and eligibility below come through the REST client passed here.
        using var host = await StartHost(new User(false, null), "tcp://127.0.0.1:1", new LoopbackRemoteOperationsApi.Client(http));
        var service = host.Services.GetRequiredService<IRemoteOperationsService>();
        var args = new TcuCommandCodeArgs(Vin, new[] { VehicleCommandCodes.RemoteWake, VehicleCommandCodes.LocationSecurity });

        // Two codes are queried, yet Assert.Single requires exactly one update back from the three
        // stored commands, and it must be a wake update.
        var wake = Assert.IsType<RemoteWakeUpdate>(Assert.Single(await service.GetStatusOfOperations(args)));
        Assert.Equal((RemoteWakeStates.Awake, RemoteWakeStateModifiers.Limited), (wake.State, wake.StateModifier));
        var eligibility = Assert.IsType<CommandEligibilityUpdate>(Assert.Single(await service.GetEligibilityOfOperations(args)));
        // The LastExecutionDate ineligible reason must surface as the TooManyRequests modifier.
        // Its threshold must come back as the Timestamp, compared in UTC because ToUniversalTime
        // normalises whichever kind the value arrives as.
        Assert.Equal((VehicleCommandCodes.RemoteWake, false, RemoteWakeEligibleModifiers.TooManyRequests, Vin),
            (eligibility.CommandCode, eligibility.IsEligible, eligibility.IsEligibleModifier, eligibility.Vin));
        Assert.Equal(threshold, eligibility.Timestamp?.ToUniversalTime());
    }

    [Fact]
    public async Task RefusedConnectionLeavesServiceUsableAndIsRetriedOnSubscribe()
    {
        int port = FreePort();
        int attempts = 0;
        // The callback counts each connection attempt the broker sees; Interlocked is used because
        // the broker may call it from its own threads.
        using var broker = await StartBroker(port, "user-token", () => Interlocked.Increment(ref attempts));
        // The token differs from the one the broker accepts, so the start-up connect is refused:
        // not connected, one attempt.
        using var host = await StartHost(new User(true, "expired-token"), $"tcp://127.0.0.1:{port}");
        var service = host.Services.GetRequiredService<IRemoteOperationsService>();
        var connection = host.Services.GetRequiredService<IAws4RemoteOpsConnection>();
        Assert.False(connection.IsConnected);
        Assert.Equal(1, attempts);

        // Subscribing makes a second connection attempt and returns without throwing, even though
        // the broker refuses it again.
        await service.SubscribeToOperations(new TcuSubscriptionArgs(Ops.Alerts, new[] { Vin }, new Handler()));
        Assert.Equal(2, attempts);
        Assert.False(connection.IsConnected);
        // SubscribeToTopics reports per topic, so the refused connection shows up as an Exception
        // on the result rather than a throw, whereas calling Connect directly throws.
        var result = (await connection.SubscribeToTopics(new[] { $"vin/{Vin}/alr" }))[$"vin/{Vin}/alr"];
        Assert.NotNull(result.Exception);
        await Assert.ThrowsAnyAsync<Exception>(() => connection.Connect());
    }

    /// <summary>The broker is down when the signed-in service starts and up at the first subscribe, which connects: each message still reaches the subscriber once.</summary>
    [Fact]
    public async Task AConnectionMadeOnlyAtSubscribeRelaysEachMessageOnce()
    {
        int port = FreePort();
        // Nothing listens on the port yet, so the connect at start-up fails.
        using var host = await StartHost(new User(true, "user-token"), $"tcp://127.0.0.1:{port}");
        var service = host.Services.GetRequiredService<IRemoteOperationsService>();
        Assert.False(service.RemoteConnections.Single().IsConnected);

        // The broker comes up only now, on the same port, before the first subscribe.
        using var broker = await StartBroker(port, "user-token");
        var handler = new Handler();
        await service.SubscribeToOperations(new TcuSubscriptionArgs(Ops.RemoteCommandUpdates, new[] { Vin }, handler));
        Assert.True(service.RemoteConnections.Single().IsConnected);

        await broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(new MqttApplicationMessageBuilder()
            .WithTopic($"vin/{Vin}/rc/upd").WithPayload(TcuOperationMessages.GetForRemoteCommandUpdatesOnVin(Vin)).Build())
            { SenderClientId = "tcu" });
        Assert.True(handler.Received.TryTake(out var received, TimeSpan.FromSeconds(10)), "message not delivered");
        Assert.IsType<RemoteWakeUpdate>(Assert.Single(received.Message.AdditionalProperties));
        // A further one-second take must come back empty, so a second delivery of the same message
        // fails the test.
        Assert.False(handler.Received.TryTake(out _, TimeSpan.FromSeconds(1)), "message delivered twice");
    }

    /// <summary>A subscribe made while the broker is down fails and is made again once it is up: each message still reaches the subscriber once.</summary>
    [Fact]
    public async Task ASubscribeThatFailedWhileTheBrokerWasDownLeavesNoSecondSubscriber()
    {
        int port = FreePort();
        using var host = await StartHost(new User(true, "user-token"), $"tcp://127.0.0.1:{port}");
        var service = host.Services.GetRequiredService<IRemoteOperationsService>();
        var handler = new Handler();
        // This subscribe happens while nothing listens; it returns without throwing and leaves the
        // connection down.
        await service.SubscribeToOperations(new TcuSubscriptionArgs(Ops.RemoteCommandUpdates, new[] { Vin }, handler));
        Assert.False(service.RemoteConnections.Single().IsConnected);

        using var broker = await StartBroker(port, "user-token");
        // The same subscription is made again once the broker is up; this one connects, and the
        // one-second check below holds that the earlier failed attempt left no extra delivery.
        await service.SubscribeToOperations(new TcuSubscriptionArgs(Ops.RemoteCommandUpdates, new[] { Vin }, handler));
        Assert.True(service.RemoteConnections.Single().IsConnected);

        await broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(new MqttApplicationMessageBuilder()
            .WithTopic($"vin/{Vin}/rc/upd").WithPayload(TcuOperationMessages.GetForRemoteCommandUpdatesOnVin(Vin)).Build())
            { SenderClientId = "tcu" });
        Assert.True(handler.Received.TryTake(out _, TimeSpan.FromSeconds(10)), "message not delivered");
        Assert.False(handler.Received.TryTake(out _, TimeSpan.FromSeconds(1)), "message delivered twice");
    }

    /// <summary>A command posted to the backend reaches the vehicle's subscribers as pending, and the status the vehicle answers with (a PATCH of it) after it.</summary>
    [Fact]
    public async Task ACommandsStatusAnsweredOnTheBackendReachesTheSubscribers()
    {
        int mqtt = FreePort();
        // Starts the backend with its MQTT port set to the free port, and the host connects to
        // that port, so the backend plays the broker here.
        var root = await DalleVik.Tests.Backend.BackendVehiclesJobTests.StartBackend($"--Mqtt:Port={mqtt}");
        using var host = await StartHost(new User(true, "user-token"), $"tcp://127.0.0.1:{mqtt}");
        var handler = new Handler();
        await host.Services.GetRequiredService<IRemoteOperationsService>().SubscribeToOperations(new TcuSubscriptionArgs(Ops.RemoteCommandUpdates, new[] { Vin }, handler));
        using var http = new HttpClient();
        // A password grant at /oidc/token; the access_token from its JSON body becomes the Bearer
        // header for the calls below.
        var login = await http.PostAsync(root + "/oidc/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "rider@example.com" }));
        http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer",
            System.Text.Json.Nodes.JsonNode.Parse(await login.Content.ReadAsStringAsync())["access_token"].ToString());
        // Posting a code-23 command returns an array whose first element carries the new id, which
        // the PATCH route then uses.
        var posted = await http.PostAsync(root + "/remoteoperations/api/v2/remote-operations", Json(new[] { new { vin = Vin, code = 23 } }));
        var id = System.Text.Json.Nodes.JsonNode.Parse(await posted.Content.ReadAsStringAsync())[0]["id"].ToString();
        var answered = await http.PatchAsync($"{root}/remoteoperations/api/v1/remote-operations/{id}", Json(new { status = "Success" }));

        Assert.Equal(HttpStatusCode.OK, answered.StatusCode);
        // Two takes of ten seconds each; a missed take yields null, which IsType rejects. The
        // sequence is lazy, so the takes run when Assert.Equal enumerates it, and that comparison
        // also fixes the order: Pending first, then Success.
        var statuses = Enumerable.Range(0, 2).Select(_ => Assert.IsType<VehicleCommandUpdateContract>(
            handler.Received.TryTake(out var item, TimeSpan.FromSeconds(10)) ? item.Message.ResponseDto : null)).Select(c => (c.Id, c.Status));
        Assert.Equal(new[] { (id, "Pending"), (id, "Success") }, statuses);
    }

    /// <summary>
    /// Serializes with Newtonsoft into UTF-8 application/json content, used for both the loopback
    /// API and the backend.
    /// </summary>
    static StringContent Json(object value) => new(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
}

/// <summary>
/// The remote operations API on 127.0.0.1: keeps the commands and eligibilities posted to it and
/// answers the app's queries from them (GET remote-operations?vin&amp;code, GET eligibility/{vin}).
/// </summary>
sealed class LoopbackRemoteOperationsApi : IDisposable
{
    /// <summary>
    /// Served by one background loop; Dispose closes it.
    /// </summary>
    readonly HttpListener listener = new();
    /// <summary>
    /// Every command ever posted, in posting order; queries filter it rather than replacing
    /// entries.
    /// </summary>
    readonly List<VehicleCommandUpdateContract> commands = new();
    /// <summary>
    /// Raw JSON bodies keyed by the full request path, so a GET on /api/v1/eligibility/{vin}
    /// returns exactly what was POSTed there.
    /// </summary>
    readonly Dictionary<string, string> eligibilities = new();

    public LoopbackRemoteOperationsApi(string baseUrl)
    {
        // HttpListener prefixes must end with a slash.
        listener.Prefixes.Add(baseUrl + "/");
        listener.Start();
        // Requests are handled one at a time in the order accepted. Once Dispose closes the
        // listener, the pending GetContextAsync fails and the discarded task ends with it.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                string path = context.Request.Url!.AbsolutePath, body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                string answer = "";
                // Routes are tried in order. A POST to v2 stores commands and answers 200 with an
                // empty body. Any request to v1 remote-operations returns the stored commands
                // matching the vin and code query values as a JSON array, empty if none match. An
                // eligibility POST stores its body. Everything else is looked up by path.
                lock (commands)
                {
                    if (path == "/api/v2/remote-operations" && context.Request.HttpMethod == "POST")
                        commands.AddRange(JsonConvert.DeserializeObject<List<VehicleCommandUpdateContract>>(body));
                    else if (path == "/api/v1/remote-operations")
                        answer = JsonConvert.SerializeObject(commands.Where(c => c.Vin == context.Request.QueryString["vin"]
                            && c.Code == int.Parse(context.Request.QueryString["code"])));
                    else if (path.StartsWith("/api/v1/eligibility/") && context.Request.HttpMethod == "POST")
                        eligibilities[path] = body;
                    else if (!eligibilities.TryGetValue(path, out answer))
                        context.Response.StatusCode = 404;
                }
                // The ?? covers the null a failed lookup leaves, so a 404 goes out with an empty
                // body.
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                await context.Response.OutputStream.WriteAsync(bytes);
                // Close sends the response, with status 200 unless it was set to 404 above.
                context.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();

    /// <summary>The app's REST client for these routes.</summary>
    public class Client(HttpClient http) : IRemoteOperationsHttpClient
    {
        /// <summary>
        /// Makes one GET per VIN and per code, using each code's numerical form, and concatenates
        /// the results. The test's two-code args therefore make two GETs and merge every command
        /// they return.
        /// </summary>
        public async Task<IEnumerable<VehicleCommandUpdateContract>> GetRemoteOperationsStatuses(IEnumerable<IRemoteOpsCommandCodeArgs> args, CancellationToken cancellationToken = default)
        {
            var result = new List<VehicleCommandUpdateContract>();
            foreach (var item in args)
                foreach (var code in item.CommandCodes)
                    result.AddRange(JsonConvert.DeserializeObject<List<VehicleCommandUpdateContract>>(await http.GetStringAsync(
                        $"/api/v1/remote-operations?vin={item.Vin}&code={code.GetNumericalCode()}", cancellationToken)));
            return result;
        }

        /// <summary>
        /// Makes one GET per args item and ignores CommandCodes. GetStringAsync throws on the 404
        /// the API returns for a VIN whose eligibility was never posted.
        /// </summary>
        public async Task<IEnumerable<VehicleCommandEligibilityContract>> GetRemoteOperationsEligibilities(IEnumerable<IRemoteOpsCommandCodeArgs> args, CancellationToken cancellationToken = default)
        {
            var result = new List<VehicleCommandEligibilityContract>();
            foreach (var item in args)
                result.Add(JsonConvert.DeserializeObject<VehicleCommandEligibilityContract>(
                    await http.GetStringAsync($"/api/v1/eligibility/{item.Vin}", cancellationToken)));
            return result;
        }
    }
}
