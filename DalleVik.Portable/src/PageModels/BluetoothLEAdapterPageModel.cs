/*
 * Drives a Bluetooth LE debug page that shows two feeds from IBLEAdapterService as text: devices
 * found by scanning, and diagnostics messages. Scan results reach ScanResultsDebugData from the
 * service's own collection (through CollectionChanged) and from a page-owned scan started by
 * ToggleScanningCommand. Both paths rebuild the whole text, so whichever ran last is shown.
 * Diagnostics messages arrive through OnDiagnosticsOutput and are appended to
 * DiagnosticsOutputData. DiagnosticLevels is a local copy of the service's levels, which the
 * remove and reset commands push back to the service. Dispose detaches both handlers and stops any
 * scan this page started.
 */
namespace DalleVik.Portable.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text;
    using Plugin.BluetoothLE;
    using DalleVik.Portable.BluetoothLE;
    using Xamarin.Essentials;

    public class BluetoothLEAdapterPageModel : PageModelBase, IDisposable
    {
        /// <summary>
        /// Placeholder shown before any diagnostics arrive. WriteDiagnosticsOutputToDebug compares
        /// against it so the placeholder is dropped on the first real message.
        /// </summary>
        private const string DiagnosticsOutputDataInitialState = "(none)";

        private readonly IBLEAdapterService bleAdapterService;

        private CommandEx toggleScanningCommand;
        private CommandEx copyDataCommand;
        private CommandEx clearDataCommand;
        private CommandEx resetDiagnosticLevelsCommand;
        private CommandEx removeDiagnosticLevelCommand;

        /// <summary>
        /// Subscription for the scan this page started. Non-null means that scan is running, and
        /// ToggleScanningCommand flips on this value.
        /// </summary>
        private IDisposable bleScanner;

        /// <summary>
        /// Holds only devices found by this page's own scan, separate from the service's
        /// ScanResults, and is used to skip duplicates by UUID.
        /// </summary>
        private ObservableCollection<IDevice> scanResults = new ObservableCollection<IDevice>();

        private ObservableCollection<BLEAdapterService.DiagnosticLevelValue> diagnosticLevels;
        private string scanResultsDebugData = string.Empty;
        private string diagnosticsOutputData = DiagnosticsOutputDataInitialState;

        public BluetoothLEAdapterPageModel(IBLEAdapterService bleAdapterService)
        {
            this.bleAdapterService = bleAdapterService;
            // Copied into a new collection so removals edit the page's list. Changes reach the
            // service only through SetDiagnosticsOutputSettings.
            this.DiagnosticLevels = new ObservableCollection<BLEAdapterService.DiagnosticLevelValue>(bleAdapterService.DiagnosticLevels);
            this.bleAdapterService.ScanResults.CollectionChanged += this.HandleScanResults_CollectionChanged;
            this.bleAdapterService.OnDiagnosticsOutput += this.BleAdapterService_OnDiagnosticsOutput;
            // Renders the service's current results immediately, so existing devices or the
            // no-devices line appear before any event fires.
            this.WriteScanResultsToDebug(bleAdapterService.ScanResults);
        }

        public ObservableCollection<BLEAdapterService.DiagnosticLevelValue> DiagnosticLevels
        {
            get => this.diagnosticLevels;

            protected set
            {
                // Compares by reference. Assigning the same instance does nothing, while each new
                // collection (as reset creates) notifies even when its contents are equal. The
                // RemoveDiagnosticLevelCommand notification makes bindings re-read that command
                // along with the list.
                if (Equals(this.DiagnosticLevels, value))
                {
                    return;
                }

                this.diagnosticLevels = value;
                this.RaisePropertyChanged(nameof(this.RemoveDiagnosticLevelCommand));
                this.RaisePropertyChanged();
            }
        }

        public string ScanResultsInstructions
        {
            get
            {
                string instructions = "Below are the results from the device scan reported by the Adapter.";
                string retrieval = "When a BTLe - enabled Vehicle or Device is selected on the HomePage, it will report its data.";
                string toggling = "A SCAN can be toggled ON to see ALL BTLe devices in the app's vicinity. (Ensure to toggle OFF or force-quit app to clear Adapter after use.)";
                string remarks = $"* BEFORE SCAN: Ensure the HomePage has a non-BTLe-enabled Vehicle or Device selected!";

                return $"{instructions}{Environment.NewLine}{retrieval} {toggling}{Environment.NewLine}{Environment.NewLine}{remarks}";
            }
        }

        public string DiagnosticsOutputInstructions
        {
            get
            {
                string instructions = "Below is the Diagnostics Output reported by the Adapter as it executes on the BTLe-enabled Vehicle or Device on the HomePage.";
                string remarks = "* GENERATOR: This output can include all discovered Services & Characteristics as well as Telemetry notifications when subscription is successful and device is ON.";
                return $"{instructions}{Environment.NewLine}{Environment.NewLine}{remarks}";
            }
        }

        public string ScanResultsDebugData
        {
            get => this.scanResultsDebugData;

            protected set
            {
                if (string.Equals(this.scanResultsDebugData, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.scanResultsDebugData = value;
                this.RaisePropertyChanged();
            }
        }

        public string DiagnosticsOutputData
        {
            get => this.diagnosticsOutputData;

            protected set
            {
                if (string.Equals(this.diagnosticsOutputData, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.diagnosticsOutputData = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unhooks the handlers first, then ends this page's scan if one is active. A scan started
        /// elsewhere is not stopped.
        /// </summary>
        public void Dispose()
        {
            if (this.bleAdapterService != null)
            {
                this.bleAdapterService.ScanResults.CollectionChanged -= this.HandleScanResults_CollectionChanged;
                this.bleAdapterService.OnDiagnosticsOutput -= this.BleAdapterService_OnDiagnosticsOutput;
            }

            if (this.bleScanner != null)
            {
                this.bleAdapterService.BLEAdapter.StopScan();
                this.bleScanner.Dispose();
                this.bleScanner = null;
            }
        }

        public CommandEx ToggleScanningCommand => this.toggleScanningCommand ?? (this.toggleScanningCommand = new CommandEx(() =>
        {
            if (this.bleScanner != null)
            {
                this.bleAdapterService.BLEAdapter.StopScan();
                this.bleScanner.Dispose();
                this.bleScanner = null;
            }
            else
            {
                // A scan already running on the adapter yields an error message instead of a
                // second subscription.
                if (this.bleAdapterService.BLEAdapter.IsScanning == false)
                {
                    this.bleAdapterService.InitializeBluetoothAdapter();

                    // Because this is debug data, get all discoverable BTLe devices regardless of whether they're supported
                    var scanConfig = new ScanConfig() { ScanType = BleScanType.LowLatency };
                    this.bleScanner = this.bleAdapterService.BLEAdapter.ScanForUniqueDevices(scanConfig).Subscribe(_ =>
                    {
                        // Devices are matched by UUID string, so a repeat report is ignored and
                        // the text is rebuilt only for new devices.
                        if (!this.scanResults.Any(obj => obj.Uuid.ToString() == _.Uuid.ToString()))
                        {
                            this.scanResults.Add(_);
                            this.WriteScanResultsToDebug(this.scanResults);
                        }
                    });

                    // Initial diagnostics output
                    this.DiagnosticsOutputData = "Scanning started";
                }
                else
                {
                    // Error
                    this.DiagnosticsOutputData = "Error: already scanning";
                }
            }
        }));

        /// <summary>
        /// The parameter selects which text to copy, "DiagnosticsOutput" or "ScanResults". Any
        /// other value does nothing.
        /// </summary>
        public CommandEx CopyDataCommand => this.copyDataCommand ?? (this.copyDataCommand = new CommandEx<string>(async (object fieldName) =>
        {
            if (fieldName.ToString() == "DiagnosticsOutput")
            {
                await Clipboard.SetTextAsync(this.DiagnosticsOutputData);
            }
            else if (fieldName.ToString() == "ScanResults")
            {
                await Clipboard.SetTextAsync(this.ScanResultsDebugData);
            }
        }));

        /// <summary>
        /// Clears to an empty string rather than the placeholder, using the same parameter names as
        /// CopyDataCommand.
        /// </summary>
        public CommandEx ClearDataCommand => this.clearDataCommand ?? (this.clearDataCommand = new CommandEx<string>((object fieldName) =>
        {
            if (fieldName.ToString() == "DiagnosticsOutput")
            {
                this.DiagnosticsOutputData = string.Empty;
            }
            else if (fieldName.ToString() == "ScanResults")
            {
                this.ScanResultsDebugData = string.Empty;
            }
        }));

        public CommandEx ResetDiagnosticLevelsCommand => this.resetDiagnosticLevelsCommand ?? (this.resetDiagnosticLevelsCommand = new CommandEx(() =>
        {
            var levelEnumValues = new List<BLEAdapterService.DiagnosticLevelValue>();

            // Always fall back on these defaults in case there is an update to BLEAdapterService.DiagnosticLevelValue enum (new value) and there is no corresponding typed value in json. So we add by iterating versus List constructor
            foreach (var levelEnumValue in Enum.GetValues(typeof(BLEAdapterService.DiagnosticLevelValue)))
            {
                if (levelEnumValue is BLEAdapterService.DiagnosticLevelValue diagnosticLevelValue)
                {
                    levelEnumValues.Add(diagnosticLevelValue);
                }
            }

            // After handing the full list to the service, the page reloads the service's levels,
            // so it shows what the service kept rather than its own list.
            this.bleAdapterService.SetDiagnosticsOutputSettings(levelEnumValues);
            this.DiagnosticLevels = new ObservableCollection<BLEAdapterService.DiagnosticLevelValue>(this.bleAdapterService.DiagnosticLevels);
        }));

        public CommandEx RemoveDiagnosticLevelCommand => this.removeDiagnosticLevelCommand ?? (this.removeDiagnosticLevelCommand = new CommandEx<BLEAdapterService.DiagnosticLevelValue>((diagnosticLevel) =>
        {
            // Removes the first matching level (a missing level is a no-op), then sends a snapshot
            // of the remaining list to the service.
            this.DiagnosticLevels.Remove(diagnosticLevel);
            this.bleAdapterService.SetDiagnosticsOutputSettings(this.DiagnosticLevels.ToList());
        }));

        private void HandleScanResults_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Monitoring and diagnosting the BLE collection
            this.WriteScanResultsToDebug(this.bleAdapterService.ScanResults);
        }

        private void BleAdapterService_OnDiagnosticsOutput(object sender, string e)
        {
            this.WriteDiagnosticsOutputToDebug(e);
        }

        private void WriteScanResultsToDebug(IEnumerable<IDevice> scanResults)
        {
            var builder = new StringBuilder();

            // Example: one device with an empty name renders as "Unidentified", then its UUID, a
            // blank line and a "_____" separator. An empty sequence gives only the no-devices
            // line.
            if (scanResults.Count() > 0)
            {
                foreach (var device in scanResults)
                {
                    string adaptaGUID = device.Uuid.ToString();

                    string unknownDevice = "Unidentified";
                    string deviceName = string.IsNullOrEmpty(device.Name) ? unknownDevice : device.Name;
                    builder.AppendLine(deviceName + Environment.NewLine + adaptaGUID + Environment.NewLine);
                    builder.AppendLine("_____");
                }
            }
            else
            {
                builder.AppendLine("(no devices have been found)");
            }

            // The setter skips notification when the rebuilt text is identical, so events for an
            // unchanged list do not refresh the view.
            this.ScanResultsDebugData = builder.ToString();
        }

        private void WriteDiagnosticsOutputToDebug(string diagnosticsOutput)
        {
            // Null or empty messages are ignored and leave the placeholder in place.
            if (string.IsNullOrEmpty(diagnosticsOutput))
            {
                return;
            }

            // Trace: from "(none)", a first message "A" gives a blank line then "A", because the
            // emptied text is still appended as a line. A second message "B" adds a blank line and
            // then "B", since the stored text already ends in a newline. The text keeps growing
            // until cleared.
            if (this.DiagnosticsOutputData == DiagnosticsOutputDataInitialState)
            {
                this.DiagnosticsOutputData = string.Empty;
            }

            var builder = new StringBuilder();
            builder.AppendLine(this.DiagnosticsOutputData);
            builder.AppendLine(diagnosticsOutput);

            this.DiagnosticsOutputData = builder.ToString();
        }
    }
}
