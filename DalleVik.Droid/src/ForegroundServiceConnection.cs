using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace DalleVik.Droid
{
    /* 
       Wraps around a long term binding between an Android component and a service. In order to bind to a service, you should use the
       ServiceConnection wrapper. Notice that it implements the ServiceConnection interface. If multiple clients bind to a service at the same time,
       the service will only call OnBind() the first time one of them binds to it. All the clients however, receive the resolved IBinder interface.
     */
    public abstract class ForegroundServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public bool IsConnected { get; private set; }

        /* 
         * The passed in handler will be the one that pulls messages off of the message queue; hence, we assign it here when constructing our messenger. 
         */
        public ForegroundServiceConnection(Handler handler)
        {
            // ServiceReady completes once, on the first connection; reconnects update IsConnected
            // but not the task.
            IsConnected = false;
            messengerFromService = new Messenger(handler);
        }

        public Task ServiceReady
        {
            get
            {
                return whenServiceReady.Task;
            }
        }

        /* 
         * Once the service has started, resolve the messenger interface so we get a channel back to the service. NOTE: This will always send a
         * client bind message, with a reply messenger, to the service.
         */
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            const int MESSAGECLIENTBIND = BoundForegroundServiceBase.CMDSERVICEREGISTERCALLBACKID;

            Android.Util.Log.Info(ForegroundServiceBase.ServiceLogTag, "ForegroundServiceConnection.OnServiceConnected()");

            // A null binder counts as not connected; ServiceReady then completes with false.
            IsConnected = service != null;
            this.MessengerToService = new Messenger(service);

            if (IsConnected)
            {
                try
                {
                    var messageToService = Message.Obtain(null, MESSAGECLIENTBIND);
                    // Without ReplyTo the service would have no channel to answer on the handler
                    // given to the constructor.
                    messageToService.ReplyTo = messengerFromService; // So service can reply by sending on target handler

                    this.MessengerToService.Send(messageToService);

                    Android.Util.Log.Info(ForegroundServiceBase.ServiceLogTag, $"OnServiceConnected(), send message {MESSAGECLIENTBIND}, messenger: {MessengerToService}");
                }
                catch
                {

                }
            }

            // TrySetResult because this callback can fire again after a reconnect while the task
            // is already complete.
            whenServiceReady.TrySetResult(IsConnected);
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            Android.Util.Log.Info(ForegroundServiceBase.ServiceLogTag, "ForegroundServiceConnection.OnServiceDisconnected()");
            IsConnected = false;
            this.MessengerToService = null; // As such, can only send messages to a connected service
        }

        /* 
         The contact that this binding has with the foreground service; member is correctly assigned from IBinder based upon the binding
         connection having taken place.
             
         NOTE: a messenger can be sent to another process through an Intent as a custom parcelable.
        */
        protected Messenger MessengerToService { get; private set; }

        private Messenger messengerFromService;
        private TaskCompletionSource<bool> whenServiceReady = new TaskCompletionSource<bool>();
    }
}
