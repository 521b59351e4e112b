/*
 * Extends the MQTT connection settings with a Name string.
 */
using System.Security.Authentication;
using DalleVik.RemoteOperations.MQTT;

namespace DalleVik.RemoteOperations.Models
{
    public interface IRemoteOpsConnectionOptions : IMqttConnectionOptions
    {
        public string Name { get; }
    }

}
