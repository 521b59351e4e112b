/*
 * Defines the permission outcome values and an async service that requests camera, camera roll,
 * location, Bluetooth and Bluetooth LE permissions. The service also exposes a
 * PermissionStatusChanged event and the last location result.
 */
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Permissions
{
    /// <summary>
    /// Unknown is 0, so it is the default value of any unassigned PermissionStatus. The explicit
    /// numbers keep each value fixed even if members are reordered.
    /// </summary>
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4,
        DeniedWithoutAsking = 5,
        GrantedWithoutAsking = 6,
    }

    public interface IPermissionService
    {
        event EventHandler<PermissionStatusChangedArgs> PermissionStatusChanged;

        PermissionStatus LastLocationPermission { get; }

        Task<PermissionStatus> RequestCameraRollPermissions();
        Task<PermissionStatus> RequestCameraPermissions();
        /// <summary>
        /// requirePreciseLocation defaults to true and suppressDeniedMessage defaults to false.
        /// </summary>
        Task<PermissionStatus> RequestLocationPermissions(bool requirePreciseLocation = true, bool suppressDeniedMessage = false);
        Task<PermissionStatus> RequestBluetoothPermissions();
        Task<PermissionStatus> RequestBluetoothLEPermissions();
    }
}
