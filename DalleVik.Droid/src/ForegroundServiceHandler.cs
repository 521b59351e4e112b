/*
 * Base Handler for a foreground service's Messenger. It runs on the looper of the thread that
 * constructs it and turns the shared start, stop and change-units codes into calls on the service,
 * passing any other code to Handler's default handling.
 */
using Android.OS;

namespace DalleVik.Droid
{
    public abstract class ForegroundServiceHandler : Handler
    {
        public ForegroundServiceHandler(ForegroundServiceBase service)
                : base(Looper.MyLooper())
        {
            this.Service = service;
        }

        protected ForegroundServiceBase Service { get; private set; }

        public override void HandleMessage(Message msg)
        {
            Android.Util.Log.Info("ServiceLog", string.Format("{0}.HandleMessage(), message: {1}", "ForegroundServiceHandler", msg?.What));

            switch (msg.What) {
                case BoundForegroundServiceBase.CMDSTARTSERVICEWORK:
                    this.Service.StartServiceWork();
                    break;
                case BoundForegroundServiceBase.CMDSTOPSERVICEWORK:
                    this.Service.StopServiceWork();
                    break;
                case BoundForegroundServiceBase.CMDCHANGEUNITS:
                    // A missing USEMETRIC key reads as false, so a units message without it
                    // switches to non-metric.
                    var pref = msg.Data.GetBoolean(BoundForegroundServiceBase.USEMETRIC);
                    this.Service.UseMetric = pref;
                    break;
                default:
                    base.HandleMessage(msg);
                    break;
            }
        }

    }
}
