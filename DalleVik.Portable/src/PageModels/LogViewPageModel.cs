/*
 * Shows the device's manufacturer, hardware version and firmware version. On RefreshLog it reads
 * the whole log file at Configuration.LogFileSpec into LogDataForDisplay.
 */
using System.IO;
using DalleVik.Portable.Models;
using XLabs.Platform.Device;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Debug page showing the device and the log file named by Configuration.LogFileSpec.
    /// </summary>
    public class LogViewPageModel : PageModelBase
    {
        private readonly IDevice device;
        private string logDataForDisplay;

        public LogViewPageModel(IDevice device)
        {
            this.device = device;
        }

        public string DeviceInfo => $"{device.Manufacturer} {device.HardwareVersion} {device.FirmwareVersion}";

        public string LogDataForDisplay
        {
            get => logDataForDisplay;
            private set { logDataForDisplay = value; RaisePropertyChanged(); }
        }

        public CommandEx RefreshLog => new CommandEx(() =>
        {
            var path = Configuration.LogFileSpec;
            // An empty path or a missing file shows empty text; otherwise the file is read in full
            // on each refresh.
            LogDataForDisplay = !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        });
    }
}
