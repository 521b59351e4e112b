using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Notification
{
    /// <summary>
    /// Notification permission checks: whether permission was asked before, whether it is held, and
    /// a request. overrideDenied defaults to true.
    /// </summary>
    public interface INotificationPlatformService
    {
        Task<bool> HasPriorPermissionRequestAsync();
        Task<bool> HasPermissionAsync();
        Task RequestPermissionAsync(bool overrideDenied = true);
    }
}
