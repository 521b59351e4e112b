/*
 * Adds binding to a foreground service. The service exposes a Messenger whose handler a subclass
 * supplies, and clients start, bind, unbind and stop it through the static helpers. Commands
 * arrive as Message What codes defined here. ForegroundServiceHandler dispatches the start, stop
 * and units codes, and a subclass handler can fill ClientCallBackMessenger so the service can
 * reply.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace DalleVik.Droid
{
    public abstract class BoundForegroundServiceBase : ForegroundServiceBase
    {
        public const int CMDSERVICEREGISTERCALLBACKID = 401;
        public const int CMDCHANGEUNITS = 203;
        public const int CMDSTARTSERVICEWORK = 1001;
        public const int CMDSTOPSERVICEWORK = 1002;

        public const string USEMETRIC = "usemetric";

        /// <summary>
        /// Starts the service before binding, so it stays alive as a started service after the
        /// client unbinds. AutoCreate creates it if needed, and the connection later receives the
        /// binder that OnBind returns.
        /// </summary>
        public static void StartBoundService(Android.Content.Context context, System.Type serviceClass, Android.Content.IServiceConnection connection, bool automaticallyStartWorker = true)
        {
            global::Android.Util.Log.Info(ServiceLogTag, "BoundForegroundServiceBase.StartBoundService, type: " + serviceClass.ToString());
            var intent = new Intent(context, serviceClass);
            StartService(context, serviceClass, automaticallyStartWorker);
            global::Android.Util.Log.Info(ServiceLogTag, "  - BindService, type: " + serviceClass.ToString());
            context.BindService(intent, connection, Bind.AutoCreate);
        }

        /// <summary>
        /// Unbinds before stopping, because Android destroys a service that is both started and
        /// bound only once it is stopped and has no bindings left.
        /// </summary>
        public static void StopBoundForegroundService(Context unbindContext, System.Type serviceClass, IServiceConnection connection)
        {
            Android.Util.Log.Info(ServiceLogTag, "BoundForegroundServiceBase.StopBoundForegroundService()");

            Android.Util.Log.Info(ServiceLogTag, "  - UnbindService");
            unbindContext.UnbindService(connection);
            StopService(unbindContext, serviceClass);
        }

        public override IBinder OnBind(Intent intent)
        {
            global::Android.Util.Log.Info(ServiceLogTag, "BoundForegroundServiceBase.OnBind()");
            return this.MyMessenger.Binder;
        }

        public override void OnCreate()
        {
            global::Android.Util.Log.Info(ServiceLogTag, "BoundForegroundServiceBase.OnCreate()");
            // OnBind reads MyMessenger, so it is created here, before any binding can be served.
            this.MyMessenger = this.CreateMessenger();
            base.OnCreate();
        }

        public Messenger MyMessenger { get; set; }

        public Messenger ClientCallBackMessenger { get; set; }

        protected abstract Messenger CreateMessenger();
    }
}
