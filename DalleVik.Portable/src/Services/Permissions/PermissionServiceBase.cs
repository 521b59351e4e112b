/*
 * Checks and requests device permissions through Xamarin.Essentials and maps the results onto the
 * app's PermissionStatus, which adds states such as GrantedWithoutAsking and DeniedWithoutAsking.
 * Every public request funnels through the delegate-based CheckAndRequestPermission. It checks
 * first, may show a rationale or a settings prompt, then requests unless told not to. Location
 * requests also track LastLocationPermission and raise PermissionStatusChanged when it differs
 * from the previous value, and the sleep and resume hooks keep that value current across
 * backgrounding.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Pages;
using Xamarin.Essentials;

namespace DalleVik.Portable.Services.Permissions
{
    public abstract class PermissionServiceBase : IPermissionService, IApplicationLifeCycleAware
    {
        private readonly IUserDialogs dialogService;
        private readonly IThreadInvocationHelper threadHelper;

        public event EventHandler<PermissionStatusChangedArgs> PermissionStatusChanged;

        /// <summary>
        /// Shared by RequestLocationPermissions, OnSleep and OnResume; it is the baseline each
        /// change event reports as OldValue.
        /// </summary>
        public PermissionStatus LastLocationPermission { get; protected set; }

        public PermissionServiceBase(IUserDialogs dialogService, IThreadInvocationHelper threadHelper)
        {
            this.dialogService = dialogService;
            this.threadHelper = threadHelper;
        }

        public virtual Task<PermissionStatus> RequestCameraPermissions() =>
            CheckAndRequestPermission<Xamarin.Essentials.Permissions.Camera>();

        /// <summary>
        /// No rationale is passed, so only the settings prompt can appear, showing the joined
        /// rationale and grant message.
        /// </summary>
        public virtual Task<PermissionStatus> RequestCameraRollPermissions() =>
            CheckAndRequestPermission<Xamarin.Essentials.Permissions.Photos>(null, StringResources.PhotosPermissionRationale + " " + StringResources.PleaseGrantPhotosPermissionMessage);

        public virtual async Task<PermissionStatus> RequestLocationPermissions(
            bool requirePreciseLocation = true,
            bool suppressDeniedMessage = false)
        {
            // A null message disables the settings prompt in both denied paths of
            // CheckAndRequestPermission.
            var deniedWithoutAskingMessage = suppressDeniedMessage ?
                null :
                StringResources.LocationPermissionRationale + " " + StringResources.PleaseGrantLocationPermissionMessage;
            PermissionStatus result = PermissionStatus.DeniedWithoutAsking;
            // The check and request run on the main thread, and result is only read after this
            // call completes.
            await threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                result = await CheckAndRequestPermission<Xamarin.Essentials.Permissions.LocationWhenInUse>(StringResources.LocationPermissionRationale, deniedWithoutAskingMessage);
            });

            // A grant is downgraded when required location services are off: for example, Granted
            // with AreRequiredLocationServicesOn returning false shows the precision message and
            // returns Denied.
            if (result != PermissionStatus.DeniedWithoutAsking && result.IsGranted() && requirePreciseLocation && !AreRequiredLocationServicesOn())
            {
                await ShowDeniedWithoutAskingMessage(StringResources.iOSPrecisionLocationMsg);
                result = PermissionStatus.Denied;
            }

            // Args are built before the property is overwritten so OldValue holds the previous
            // status; an unchanged status raises nothing.
            if (result != LastLocationPermission)
            {
                var args = new PermissionStatusChangedArgs(result, LastLocationPermission);
                LastLocationPermission = result;
                PermissionStatusChanged?.Invoke(this, args);
            }

            return LastLocationPermission;
        }

        public virtual Task<PermissionStatus> RequestBluetoothPermissions()
        {
            // The base reports Bluetooth as granted without any check; subclasses can override it.
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// BLE access is gated on the when-in-use location permission, and with no denied message a
        /// denial never opens the settings prompt.
        /// </summary>
        public virtual Task<PermissionStatus> RequestBluetoothLEPermissions() =>
            CheckAndRequestPermission<Xamarin.Essentials.Permissions.LocationWhenInUse>(StringResources.LocationPermissionBLERationale);

        /// <summary>
        /// This service is registered for application lifecycle events
        /// Basically this service is an app property rather than a view property
        /// We use application lifecycle events to provide an value update while the app is dormant
        /// </summary>
        public async void OnSleep()
        {
            // Refreshes the stored status without raising PermissionStatusChanged, so OnResume
            // compares against the state at sleep time and reports only changes made in the
            // background; string.Empty is non-null, so on iOS a Denied check still shows the
            // settings prompt.
            LastLocationPermission = await CheckAndRequestPermission<Xamarin.Essentials.Permissions.LocationWhenInUse>(StringResources.LocationPermissionRationale, string.Empty, suppressRequest: true);
        }

        public async void OnResume()
        {
            //Sometimes Apple offers the user the ability to change the permission granted status while the app is in the background
            //so on resume we should check the permission status before taking any action
            var permission = await CheckAndRequestPermission<Xamarin.Essentials.Permissions.LocationWhenInUse>(StringResources.LocationPermissionRationale, string.Empty, suppressRequest: true);
            // Same change rule as RequestLocationPermissions: args capture the old value first,
            // and equal statuses raise nothing.
            if(permission != LastLocationPermission)
            {
                var args = new PermissionStatusChangedArgs(permission, LastLocationPermission);
                LastLocationPermission = permission;
                PermissionStatusChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Returning false from an override makes granted location requests with
        /// requirePreciseLocation come back as Denied.
        /// </summary>
        protected virtual bool AreRequiredLocationServicesOn()
        {
            return true;
        }

        /// <summary>
        /// suppessRequest passes no request delegate, so only the check, the iOS denied branch and
        /// the rationale alert can run.
        /// </summary>
        protected Task<PermissionStatus> CheckAndRequestPermission(
            Xamarin.Essentials.Permissions.BasePlatformPermission permission,
            string rationale = null,
            string deniedWithoutAskingMessage = null,
            bool suppessRequest = false) =>
            !suppessRequest ?
                CheckAndRequestPermission(
                    async () => await permission.CheckStatusAsync(),
                    async () => await permission.RequestAsync(),
                    () => permission.ShouldShowRationale(),
                    rationale, deniedWithoutAskingMessage)
            :
                CheckAndRequestPermission(
                    async () => await permission.CheckStatusAsync(),
                    null,
                    () => permission.ShouldShowRationale(),
                    rationale,
                    deniedWithoutAskingMessage,
                    suppressRequest: true);

        protected Task<PermissionStatus> CheckAndRequestPermission<TPermission>(
            string rationale = null,
            string deniedWithoutAskingMessage = null,
            bool suppressRequest = false)
            where TPermission : Xamarin.Essentials.Permissions.BasePermission, new() =>
            !suppressRequest ?
                CheckAndRequestPermission(
                    async () => await Xamarin.Essentials.Permissions.CheckStatusAsync<TPermission>(),
                    async () => await Xamarin.Essentials.Permissions.RequestAsync<TPermission>(),
                    Xamarin.Essentials.Permissions.ShouldShowRationale<TPermission>,
                    rationale, deniedWithoutAskingMessage)
            :
                CheckAndRequestPermission(
                    async () => await Xamarin.Essentials.Permissions.CheckStatusAsync<TPermission>(),
                    null,
                    Xamarin.Essentials.Permissions.ShouldShowRationale<TPermission>,
                    rationale,
                    deniedWithoutAskingMessage,
                    suppressRequest: true);

        protected async Task<PermissionStatus> CheckAndRequestPermission(
            Func<Task<Xamarin.Essentials.PermissionStatus>> checkFunc,
            Func<Task<Xamarin.Essentials.PermissionStatus>> requestFunc,
            Func<bool> shouldShowRationaleFunc,
            string rationale = null,
            string deniedWithoutAskingMessage = null,
            bool suppressRequest = false)
        {
            var status = await checkFunc();
            // An already granted permission reports GrantedWithoutAsking, so callers test
            // IsGranted rather than compare with Granted.
            if (status == Xamarin.Essentials.PermissionStatus.Granted)
            {
                return PermissionStatus.GrantedWithoutAsking;
            }

            // On iOS a Denied check is not re-requested; the settings prompt appears only when a
            // denied message was given, and it shows the location rationale text whatever that
            // message is.
            if (status == Xamarin.Essentials.PermissionStatus.Denied && Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                if (deniedWithoutAskingMessage != null)
                {
                    await ShowDeniedWithoutAskingMessage(StringResources.LocationPermissionRationale);
                }
                return PermissionStatus.DeniedWithoutAsking;
            }

            // The rationale alert can appear even in suppressed mode when the platform says it
            // should.
            if (shouldShowRationaleFunc() && rationale != null)
            {
                await dialogService.AlertAsync(rationale);
            }

            if (!suppressRequest && requestFunc != null)
            {
                // For example, a request that returns Denied after 150 ms becomes
                // DeniedWithoutAsking with the settings prompt, while one that returns Denied
                // after 2 seconds falls through and maps to Denied.
                var sw = new Stopwatch();
                sw.Start();
                status = await requestFunc();
                sw.Stop();
                //iOS behavior <400ms seems to be when the user request is silenced by ios.  Otherwise the user explicitly selected denied at dialog
                if (sw.ElapsedMilliseconds < 400 && status == Xamarin.Essentials.PermissionStatus.Denied)
                {
                    if (deniedWithoutAskingMessage != null)
                    {
                        await ShowDeniedWithoutAskingMessage(deniedWithoutAskingMessage);
                    }
                    return PermissionStatus.DeniedWithoutAsking;
                }
            }

            // Every status that reaches here, including a successful request, maps one-to-one to
            // the app's enum.
            return status.ToRcStatus();
        }

        protected async Task ShowDeniedWithoutAskingMessage(string message)
        {
            // Opens the app's settings page only when the user confirms the dialog.
            if(await dialogService.ConfirmAsync(message, okText: StringResources.GoToSettings))
            {
                AppInfo.ShowSettingsUI();
            }
        }
    }

    public class PermissionStatusChangedArgs : EventArgs
    {
        public PermissionStatus NewValue { get; protected set; }

        public PermissionStatus OldValue { get; protected set; }

        public PermissionStatusChangedArgs(PermissionStatus newValue, PermissionStatus oldValue)
        {
            this.NewValue = newValue;
            this.OldValue = oldValue;
        }
    }

    public static class PermissionStatusExtensions
    {
        /// <summary>
        /// Both granted states count, so checks here cover a fresh grant and an earlier one.
        /// </summary>
        public static bool IsGranted(this PermissionStatus status) =>
            status == PermissionStatus.Granted || status == PermissionStatus.GrantedWithoutAsking;

        /// <summary>
        /// Xamarin.Essentials' statuses carry the same names and numbers as the app's.
        /// </summary>
        public static PermissionStatus ToRcStatus(this Xamarin.Essentials.PermissionStatus status) => (PermissionStatus)(int)status;
    }
}
