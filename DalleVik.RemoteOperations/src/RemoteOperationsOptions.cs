using System.Collections.Generic;
using DalleVik.RemoteOperations.Models;

namespace DalleVik.RemoteOperations;

public class RemoteOperationsOptions
{
    /// <summary>
    /// The configuration section that is bound onto these options when the host is built.
    /// </summary>
    public const string SectionName = "RemoteOperationsProvider";
    public string ConfigurationName => SectionName;
    public string Name { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    /// <summary>
    /// A plain MQTT broker to use in place of the signed AWS websocket, e.g. "tcp://127.0.0.1:1883".
    /// </summary>
    public string BrokerUri { get; set; }
    /// <summary>
    /// Starts empty so callers can enumerate it even when the section lists no connections.
    /// </summary>
    public List<IRemoteOpsConnectionOptions> Connections { get; set; } = new();
}
