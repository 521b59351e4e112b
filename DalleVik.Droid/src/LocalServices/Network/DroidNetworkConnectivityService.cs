/*
 * Gives the Android mobile network operator name to the shared connectivity service. The
 * constructor needs MainActivity.Activity to be set. A null TelephonyManager is fetched again on
 * demand, and any failure reports "None".
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Services;
using Android.Telephony;
using Android.Content;

namespace DalleVik.Droid.LocalServices.Network
{
    public class DroidNetworkConnectivityService : DalleVik.Portable.NetworkConnectivityService
    {
        private TelephonyManager telephonyManager;

        public DroidNetworkConnectivityService(IEventHub eventHub, IConnectivity connectivity)
            : base(eventHub, connectivity)
        {
            telephonyManager = (MainActivity.Activity.GetSystemService(Context.TelephonyService) as TelephonyManager);
        }

        /// <summary>
        /// Example: with no activity, or on any other exception, the result is the string "None",
        /// never an exception.
        /// </summary>
        protected override string GetCellularProvider()
        {
            try
            {
                // Rare but this can become null after the activity has been running for sometime
                if (telephonyManager == null)
                {
                    telephonyManager = (MainActivity.Activity.GetSystemService(Context.TelephonyService) as TelephonyManager);
                }

                return telephonyManager.NetworkOperatorName;
            }
            catch
            {
                return "None";
            }
        }
    }
}
