using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.RemoteOperations;
using DalleVik.RemoteOperations.AWS;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.MQTT;
using DalleVik.RemoteOperations.Services.Platforms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;
using Ops = DalleVik.RemoteOperations.Services.Platforms.TcuSubscriptionArgs.TcuSubscriptionOperations;

namespace DalleVik.Tests.RemoteOperations;

public class RemoteOperationsRuleTests
{
    /// <summary>
    /// Only SecretKey and BodyHash carry values; the connection members return null.
    /// </summary>
    record SigningOptions(string SecretKey, string BodyHash) : IMqttConnectionOptions
    {
        public string Host => null;
        public string Region => null;
        public string AccessKey => null;
        public string AuthorizerName => null;
    }

    // AWS's published SigV4 example (IAM ListUsers, 2015-08-30); the expected signature was
    // recomputed independently (Python hmac/hashlib) from the same canonical request.
    [Fact]
    public void SignerMatchesAwsSigV4Example()
    {
        // Endpoint, method, service and region feed the credential scope and canonical request,
        // together with the headers, query string and body hash passed on each call.
        var signer = new Aws4MqttSigner { EndpointUri = new Uri("https://iam.amazonaws.com/"), HttpMethod = "GET", Service = "iam", Region = "us-east-1" };
        var headers = new Dictionary<string, string>
        {
            ["X-Amz-Date"] = "20150830T123600Z",
            ["Host"] = "iam.amazonaws.com",
            ["Content-Type"] = "application/x-www-form-urlencoded; charset=utf-8",
        };
        var options = new SigningOptions("wJalrXUtnFEMI/K7MDENG+bPxRfiCYEXAMPLEKEY",
            "e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855");

        // The expected value is a lowercase hex HMAC-SHA256 digest.
        Assert.Equal("5d672d79c15b13162d9279b0855cfba6789a8edb4c82c400e06b5924a6f2b5d7",
            signer.ComputeSignature(headers, "Version=2010-05-08&Action=ListUsers", options));
        // The websocket URL form: date in the query, path /mqtt, query given out of order (same
        // independent recomputation).
        signer.EndpointUri = new Uri("wss://broker.example/mqtt");
        signer.Service = "iotdevicegateway";
        // The same signer is reused with a new endpoint and service. The query parameters arrive
        // unsorted, so this matches only if the signer sorts them as the canonical form requires.
        Assert.Equal("70ca0fb8470e248c698affaa17013fe4e4858412cf677e678ce27ab827898e0d",
            signer.ComputeSignature(new Dictionary<string, string> { ["host"] = "broker.example" },
                "X-Amz-Date=20150830T123600Z&X-Amz-Algorithm=AWS4-HMAC-SHA256&X-Amz-SignedHeaders=host" +
                "&X-Amz-Credential=AKIDEXAMPLE%2F20150830%2Fus-east-1%2Fiotdevicegateway%2Faws4_request", options));
    }

    [Fact]
    public void TopicsAreBuiltPerVinAndVinIsReadBack()
    {
        var args = new TcuSubscriptionArgs(Ops.RemoteCommandUpdates, new[] { "VIN1", "VIN2" });
        // Produces one topic per VIN in input order, in the form vin/<VIN>/rc/upd, each typed with
        // the command-update contract.
        Assert.Equal(new[] { "vin/VIN1/rc/upd", "vin/VIN2/rc/upd" }, args.Topics.Select(t => t.Topic));
        Assert.All(args.Topics, t => Assert.Equal(typeof(VehicleCommandUpdateContract), t.ResponseTopicType.DtoType));
        // A null VIN list gives no topics.
        Assert.Empty(new TcuSubscriptionArgs(Ops.Telemetry, null).Topics);
        // Ride topics carry no DTO type.
        Assert.Null(new TcuSubscriptionArgs(Ops.Rides, new[] { "VIN1" }).Topics.Single().ResponseTopicType.DtoType);
    }

    [Fact]
    public async Task ProviderHostReadsItsEmbeddedBrokerSetting()
    {
        var provider = new RemoteOperationsProvider(AppContext.BaseDirectory, new RemoteOpsTestHost.User(false, null), null, new RemoteOpsTestHost.AppConfig());
        // Initialize returns the host, which is disposed when the test ends.
        using var host = await provider.Initialize();
        // The expected broker is a local plain-TCP MQTT address on port 1883.
        Assert.Equal("tcp://127.0.0.1:1883", host.Services.GetRequiredService<IOptions<RemoteOperationsOptions>>().Value.BrokerUri);
    }
}
