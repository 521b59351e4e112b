using DalleVik.RemoteOperations.Models;

namespace DalleVik.RemoteOperations.AWS
{
    /// <summary>
    /// A subscription service whose topics are served over the AWS IoT connection.
    /// </summary>
    public interface IAws4SupportedSubscriptionService : IRemoteOpsSubscriptionService
    {
    }
}
