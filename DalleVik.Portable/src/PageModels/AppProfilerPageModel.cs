/*
 * Backs a profiling page that shows data collected by DiagnosticsLogger as text. Three commands,
 * created once in the constructor, each replace HeaderText and ProfileText with one report: object
 * counts, method timings or network traffic. IsProfilingEnabled reads its state straight from the
 * logger and writes only the user opt-out flag, so the page keeps no profiling state of its own.
 * Turning profiling off clears the logger's collected data and blanks both texts. Each report
 * command also times itself through the logger, so using the page adds entries to the method
 * statistics.
 */
namespace DalleVik.Portable.PageModels
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using DalleVik.Portable.Services;

    public class AppProfilerPageModel : PageModelBase
    {
        private string headerText;
        private string profileText;

        private CommandEx showObjCounts;
        private CommandEx showMethodExecution;
        private CommandEx showNetworkTraffic;

        /// <summary>
        /// The commands are assigned through the private setters so change notifications fire.
        /// ProfileText starts as a usage guide and is replaced by the first report or emptied by
        /// disabling profiling.
        /// </summary>
        public AppProfilerPageModel()
        {
            this.ShowObjCounts = new CommandEx(this.SetupObjectCountsText);
            this.ShowMethodExecution = new CommandEx(this.SetupMethodExecutionText);
            this.ShowNetworkTraffic = new CommandEx(this.SetupNetworkTrafficText);

            this.HeaderText = "TIPS:";
            this.ProfileText = @"Tap buttons to refresh.
Disabled and Re-enable to clear.
All content is in CSV format. Copy All, email to yourself, then place in a csv(text) file to open in excel.

OBJECTS
Object counts for all object still in memory will be displayed
Ordered by most to least number of instances still alive
Followed by a list of all active objects, who created them (if available), and create timestamp
** Stats only appear for objects that are explicitly profiled in the code

METHOD
A = Average Time (ms)
- = Min Time (ms)
+ = Max Time (ms)
UI = Count of Execution on UI Thread
BG = Count of Execution on Background Thread
** Stats only apear for methods that are explicitly profiled in code

NETWORK
A = Average Response Time (ms)
- = Min Response Time (ms)
+ = Max Response Time (ms)
UA = Average Upload (Request) Bytes
U- = Min Upload (Request) Bytes
U+ = Max Upload (Request) Bytes
DA = Average Download (Response) Bytes
D- = Min Download (Response) Bytes
D+ = Max Download (Response) Bytes
F = Failure Count
S = Success Count
** Failed network calls are not counted in time/bytes metrics
** Failed calls with time of call, milleseconds before error, and size of request body are at the bottom ";
        }

        public string HeaderText
        {
            get => this.headerText;
            private set => this.SetProperty(ref this.headerText, value);
        }

        public string ProfileText
        {
            get => this.profileText;
            set => this.SetProperty(ref this.profileText, value);
        }

        /// <summary>
        /// Chosen only from the config-level flag, not the user toggle. No change notification is
        /// raised for it here, so bindings see whatever it returns when they read it.
        /// </summary>
        public string EnableProfilingText
        {
            get
            {
                if (DiagnosticsLogger.IsProfilingDisabledByConfig)
                {
                    return "No Profiling For Production";
                }

                return "Enable Profiling";
            }
        }

        public bool IsProfilingEnabled
        {
            get => DiagnosticsLogger.IsProfilingEnabled;
            set
            {
                // The early return on an unchanged value stops a repeated false from clearing the
                // logger again or raising a redundant notification.
                if (this.IsProfilingEnabled == value)
                {
                    return;
                }

                // Only the user opt-out flag is written, and the getter keeps reading
                // DiagnosticsLogger.IsProfilingEnabled rather than a local copy.
                DiagnosticsLogger.IsProfilingDisabledByUser = !value;

                // Disabling discards all collected data and blanks the page. After re-enabling,
                // the texts stay empty until a command runs.
                if (!value)
                {
                    DiagnosticsLogger.Clear();
                    this.HeaderText = string.Empty;
                    this.ProfileText = string.Empty;
                }

                this.RaisePropertyChanged();
            }
        }

        public CommandEx ShowObjCounts
        {
            get => this.showObjCounts;
            private set => this.SetProperty(ref this.showObjCounts, value);
        }

        public CommandEx ShowMethodExecution
        {
            get => this.showMethodExecution;
            private set => this.SetProperty(ref this.showMethodExecution, value);
        }

        public CommandEx ShowNetworkTraffic
        {
            get => this.showNetworkTraffic;
            private set => this.SetProperty(ref this.showNetworkTraffic, value);
        }

        /// <summary>
        /// The three Setup methods share one pattern. Each captures a start time, fills the header
        /// and text from the logger when profiling is on (or shows a disabled notice otherwise),
        /// then records the call.
        /// </summary>
        private void SetupObjectCountsText()
        {
            var startOfMethod = DateTime.UtcNow;

            if (this.IsProfilingEnabled)
            {
                this.HeaderText = "Objects";
                this.ProfileText = DiagnosticsLogger.GetMemoryData();
            }
            else
            {
                this.HeaderText = "Profiling is disabled";
                this.ProfileText = string.Empty;
            }

            // Recorded after the text is set, so the timing covers building the report. GetType()
            // gives the runtime type, so a subclass would log under its own name rather than
            // AppProfilerPageModel.
            DiagnosticsLogger.RecordMethodCall(startOfMethod, $"{this.GetType().Name}.SetupObjectCountsText");
        }

        private void SetupMethodExecutionText()
        {
            var startOfMethod = DateTime.UtcNow;

            if (this.IsProfilingEnabled)
            {
                this.HeaderText = "Methods";
                this.ProfileText = DiagnosticsLogger.GetMethodTraceStats();
            }
            else
            {
                this.HeaderText = "Profiling is disabled";
                this.ProfileText = string.Empty;
            }

            DiagnosticsLogger.RecordMethodCall(startOfMethod, $"{this.GetType().Name}.SetupMethodExecutionText");
        }

        private void SetupNetworkTrafficText()
        {
            var startOfMethod = DateTime.UtcNow;

            if (this.IsProfilingEnabled)
            {
                this.HeaderText = "Network";
                this.ProfileText = DiagnosticsLogger.GetNetworkTrafficStats();
            }
            else
            {
                this.HeaderText = "Profiling is disabled";
                this.ProfileText = string.Empty;
            }

            DiagnosticsLogger.RecordMethodCall(startOfMethod, $"{this.GetType().Name}.SetupNetworkTrafficText");
        }
    }
}
