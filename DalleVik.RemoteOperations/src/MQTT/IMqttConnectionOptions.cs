/*
 * Read-only string settings for an MQTT connection: host, region, key pair, body hash and
 * authorizer name.
 */
using System.Security.Authentication;

namespace DalleVik.RemoteOperations.MQTT
{
    public interface IMqttConnectionOptions
    {
        public string Host { get; }

        public string Region { get; }

        public string AccessKey { get; }

        public string SecretKey { get; }

        public string BodyHash { get; }

        public string AuthorizerName { get; }
    }
}
