using System.Collections.Generic;
using System.Threading.Tasks;
using Splat;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Writes each Bluetooth event to the log; one given a Localytics tag is also tagged with the VIN and firmware.
    /// </summary>
    public class LocalyticsBluetoothLogService : ILocalyticsBluetoothLogService, IEnableLogger
    {
        public Task LogBluetoothEvent(string eventName, string vin, string firmwareVersion, string localyticsTag = null)
        {
            this.Log().Info($"[{firmwareVersion}] {eventName} (VIN '{vin}')");
            if (localyticsTag != null)
            {
                App.Localytics.TagEvent(localyticsTag, new Dictionary<string, string> { { AnalyticsEventTags.IVI.Vin, vin }, { "Firmware", firmwareVersion } });
            }

            return Task.CompletedTask;
        }
    }
}
