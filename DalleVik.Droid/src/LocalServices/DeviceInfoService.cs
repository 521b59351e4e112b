/*
 * Reads the Android ID and the Google Play advertising ID, returning an empty string instead of
 * throwing when either lookup fails. The advertising ID lookup runs on a background thread through
 * the injected helper. A TaskCompletionSource carries its result back to the awaiting caller.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Google.Ads.Identifier;
using Android.Provider;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services.Device;
using Splat;

namespace DalleVik.Droid.LocalServices
{
    public class DeviceInfoService : IDeviceInfoService, IEnableLogger
    {
        private readonly IThreadInvocationHelper threadHelper;

        public DeviceInfoService (IThreadInvocationHelper threadHelper)
        {
            this.threadHelper = threadHelper;
        }

        public string GetDeviceID()
        {
            // Stays empty when the secure settings lookup throws, so callers get an empty string
            // rather than an exception.
            var deviceID = string.Empty;

            try
            {
                deviceID = Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
            }
            catch (Exception ex)
            {
                this.Log().Warn($"Failed to retrieve device identifier.  {ex.Message}");
            }

            return deviceID;
        }

        public async Task<string> GetAdvertizingID()
        {
            var advertisingID = string.Empty;

            try
            {
                var eventComplete = new TaskCompletionSource<string>();

                threadHelper.InvokeOnBackgroundThread(() =>
                {
                    //need to run on thread otherwise Google libs complain
                    try
                    {
                        var info = AdvertisingIdClient.GetAdvertisingIdInfo(Application.Context);
                        var id = info.Id;

                        eventComplete.SetResult(id);
                    }
                    catch (Exception e)
                    {
                        // Completing with an empty string here keeps the awaited task from waiting
                        // forever when the lookup throws.
                        eventComplete.SetResult("");
                        this.Log().Error($"Failed to retrieve advertising identifier.  {e.Message}");
                    }
                });

                advertisingID = await eventComplete.Task;
            }
            catch (Exception e)
            {
                // Catches failures from scheduling the background work itself; the result then
                // stays empty.
                this.Log().Error($"Failed to retrieve advertising identifier.  {e.Message}");
            }

            return advertisingID;
        }
    }
}
