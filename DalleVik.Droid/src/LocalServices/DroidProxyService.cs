/*
 * Starts and stops DroidProxyForegroundService to follow the proxy Bluetooth connection.
 * StartListeningForDevice stores the context used to build the service intents and starts the
 * service at once if the proxy is already connected. It also subscribes to Bluetooth messages on
 * the event hub, so later connects and disconnects start or stop the service.
 */
using System;
using Android.Content;
using FFImageLoading;
using FFImageLoading.Cache;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Messages;
using Splat;
using Xamarin.Essentials;

namespace DalleVik.Droid.LocalServices
{
    public class DroidProxyService : IEnableLogger
    {
        private readonly IProxyConnectionManager proxyConnection;
        private readonly IEventHub eventHub;
        private readonly IThreadInvocationHelper threadHelper;
        private Context context;

        public DroidProxyService(IProxyConnectionManager proxyConnectionManager, IEventHub eventHub, IThreadInvocationHelper threadHelper)
        {
            proxyConnection = proxyConnectionManager;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;
        }

        public void StartListeningForDevice(Context context) 
        {
            // The context has to be stored before the connected check and the subscription,
            // because both paths build intents from it.
            this.context = context;
            if (proxyConnection.IsConnected())
            {
                threadHelper.InvokeOnBackgroundThread(async () => await StartProxyForegroundService());
            }
            
            // Each call adds another subscription and replaces the stored context; messages for
            // other connection names or event types are ignored.
            eventHub.Subscribe<IVIBluetoothMessage>(async msg => 
                {
                    await System.Threading.Tasks.Task.Delay(0);  // for suppress warning.
                    if (msg.Name == BluetoothConnectionName.ProxyProtocol)
                    {
                        if (msg.EventType == BluetoothEventType.Connect)
                        {
                            await StartProxyForegroundService();
                        }
                        else if (msg.EventType == BluetoothEventType.Disconnect)
                        {
                            StopProxyForegroundService();
                        }
                    }
                });
        }

        private async System.Threading.Tasks.Task StartProxyForegroundService()            
        {
            await System.Threading.Tasks.Task.Delay(0);  // for suppress warning.
            var intent = new Intent(context, typeof(DroidProxyForegroundService));
            // StartService delivers this intent, action included, to the service's start command.
            intent.SetAction("DalleVik.Droid.LocalServices.ForegroundService.START_SERVICE");
            context.StartService(intent);
        }

        private void StopProxyForegroundService()
        {
            var intent = new Intent(context, typeof(DroidProxyForegroundService));
            intent.SetAction("DalleVik.Droid.LocalServices.ForegroundService.STOP_SERVICE");
            // StopService stops the service matched by its component class; the action on this
            // intent is not delivered to the service.
            context.StopService(intent);
        }
    }
}
