/*
 * Keeps a Bluetooth network proxy connected for as long as this foreground service runs. When the
 * base class starts the worker, StartServiceWork resolves the connection manager and thread
 * helper, builds the proxy and starts connecting without waiting. StopServiceWork disconnects and
 * drops the proxy. The other overrides supply the notification texts, channel, id and request code
 * that the base class uses.
 */
using Android.App;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Extensions;
using Splat;

namespace DalleVik.Droid
{
    [Service]
    public class DroidProxyForegroundService : ForegroundServiceBase, IEnableLogger
    {
        public const string RensarenIviBluetoothDeviceName = "rensaren-bluetooth v2";
        /// <summary>
        /// Android replaces a notification that is posted with the same id, so this value differs
        /// from the group ride service's id.
        /// </summary>
        private const int NotificationId = 473728;
        private const string NotifificationChannelId = "com.rensaren.ridecommand.vehicleconnection";
        private const int RequestCode = 3;

        private BluetoothNetworkProxy proxy;

        public override void StartServiceWork()
        {
            var connectionManager = AppIoC.Resolve<IProxyConnectionManager>();
            var threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();

            proxy = new BluetoothNetworkProxy(connectionManager, threadHelper);
            // The connection is not awaited. A failed connect is logged as a warning and the
            // service keeps running.
            proxy.Connect().LogFaulted("Unable to initialize connection to bluetooth proxy", this, LogLevel.Warn);
        }

        public override void StopServiceWork()
        {
            if (proxy != null)
            {
                proxy.Disconnect();
            }

            proxy = null;
            // Clearing isStarted lets a later start command run StartServiceWork again.
            isStarted = false;
        }

        public override string GetTitleText()
        {
            return StringResources.DroidProxyNotificationTitle;
        }

        public override string GetContentText()
        {
            return StringResources.DroidProxyNotificationContext;
        }

        public override int GetNotificationId()
        {
            return NotificationId;
        }

        protected override string GetChannelId()
        {
            return NotifificationChannelId;
        }

        protected override string GetChannelName()
        {
            return DalleVik.Portable.StringResources.DroidProxyNotificationChannelTitle;
        }

        protected override string GetChannelDescription()
        {
            // The description reuses the channel title text.
            return DalleVik.Portable.StringResources.DroidProxyNotificationChannelTitle;
        }

        protected override int GetRequestCode()
        {
            return RequestCode;
        }
    }
}
