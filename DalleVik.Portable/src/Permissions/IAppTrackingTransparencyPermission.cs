using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DalleVik.Portable.Permissions
{
    /// <summary>
    /// Abstraction over the app tracking transparency permission, returning Xamarin.Essentials
    /// PermissionStatus values.
    /// </summary>
    public interface IAppTrackingTransparencyPermission
    {
        /// <summary>
        /// Requests the app tracking transparency permission from the user.
        /// </summary>
        /// <returns>An awaitable object that returns a PermissionStatus indicating the status of the permission request.</returns>
        Task<PermissionStatus> RequestAsync();

        /// <summary>
        /// Checks the status of the app tracking transparency permission.
        /// </summary>
        /// <returns>An awaitable object that returns a PermissionStatus indicating the status of the permission.</returns>
        Task<PermissionStatus> CheckStatusAsync();

        /// <summary>
        /// Ensures the app has declared the necessary permissions for app tracking transparency.
        /// </summary>
        void EnsureDeclared();

        /// <summary>
        /// Determines whether the app should display a rationale for requesting the permission.
        /// </summary>
        /// <returns>True if the app should show a rationale for requesting the permission, otherwise false.</returns>
        bool ShouldShowRationale();
    }
}
