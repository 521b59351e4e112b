using DalleVik.RemoteOperations.Models;

namespace DalleVik.RemoteOperations.AWS
{
    /// <summary>
    /// The remote operations connection to the AWS IoT broker.
    /// </summary>
    public interface IAws4RemoteOpsConnection : IRemoteOpsConnection
    {
    }
}
