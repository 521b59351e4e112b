/*
 * Supplies Android-specific permission definitions to the shared permission service. Camera roll
 * and Bluetooth requests both go through the base class's CheckAndRequestPermission. Each passes a
 * permission object whose RequiredPermissions list depends on the running Android version, which
 * is read every time the property is evaluated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.OS;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services.Permissions;
using static Xamarin.Essentials.Permissions;

namespace DalleVik.Droid.LocalServices.Permissions
{
    public class DroidPermissionService : PermissionServiceBase
    {
        public DroidPermissionService(IUserDialogs dialogService, IThreadInvocationHelper threadHelper) : base(dialogService, threadHelper)
        {
        }

        public override Task<PermissionStatus> RequestCameraRollPermissions()
        {
            // The denied message is the storage rationale followed by the text asking the user to
            // grant access.
            var deniedMessage =
                $"{StringResources.LocalStoragePermissionRationale} {StringResources.PleaseGrantLocalStoragePermissionMessage}";
            return CheckAndRequestPermission(new ReadStoragePermission(),
                StringResources.LocalStoragePermissionRationale,
                deniedMessage, false);
        }

        public override Task<PermissionStatus> RequestBluetoothPermissions()
        {
            return CheckAndRequestPermission(new BluetoothPermission(), null, null);
        }
    }

    public class ReadStoragePermission : BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime) [] RequiredPermissions
        {
            get
            {
                var toRet = new List<(string androidPermission, bool isRuntime)>();
                // Android 13 (Tiramisu) and later need the media images permission. Android 10 (Q)
                // through 12 need media location plus external storage read. Older versions need
                // external storage read and write.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    toRet.Add((Android.Manifest.Permission.ReadMediaImages, true));
                }
                else if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    toRet.Add((Android.Manifest.Permission.AccessMediaLocation, true));
                    toRet.Add((Android.Manifest.Permission.ReadExternalStorage, true));
                }
                else
                {
                    toRet.Add((Android.Manifest.Permission.ReadExternalStorage, true));
                    toRet.Add((Android.Manifest.Permission.WriteExternalStorage, true));
                }

                return toRet.ToArray();
            }
        }
    }

    public class BluetoothPermission : BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime) [] RequiredPermissions
        {
            get
            {
                var toRet = new List<(string androidPermission, bool isRuntime)>();
                // Below Android 12 (S) the list stays empty, so there are no runtime Bluetooth
                // permissions to ask for.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                {
                    toRet.Add((Android.Manifest.Permission.BluetoothScan, true));
                    toRet.Add((Android.Manifest.Permission.BluetoothConnect, true));
                }

                return toRet.ToArray();
            }
        }
    }
}
