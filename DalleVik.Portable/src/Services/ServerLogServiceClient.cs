/*
 * Sends log entries as JSON to the server's log endpoint. The awaited Post sends a caller-built
 * batch. The other Post builds a single entry and starts the request without waiting, logging any
 * failure or non-success status locally in a continuation. LogEntries and LogEntry define the JSON
 * body, and LogEntry can also be filled from Bluetooth event info under a fixed set of data keys.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public class ServerLogServiceClient : ServiceClientBase, IServerLogServiceClient, IEnableLogger
    {
        private string controllerName = "log";

        protected override bool AllowAsAnonymous => true;

        public ServerLogServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        /// <summary>
        /// The response status isn't checked here; only exceptions from the request reach the
        /// caller.
        /// </summary>
        public async Task Post(LogEntries logEntries, CancellationTokenSource tokenSource = null)
        {
            await MakePostRequest(controllerName, logEntries, tokenSource);
        }

        /// <summary>
        /// Returns as soon as the request has started; the outcome is handled only by the
        /// continuation.
        /// </summary>
        public void Post(LogLevel level, string source, Dictionary<string, object> entries, CancellationTokenSource tokenSource = null)
        {
            var logEntries = new LogEntries();

            // Fatal is sent as Error, so this overload never posts a fatal level.
            if (level == LogLevel.Fatal)
                level = LogLevel.Error;

            // The enum name is lowercased, so Error is sent as "error".
            var levelString = level.ToString().ToLower();
            logEntries.Entries.Add(new LogEntry()
            {
                Level = levelString,
                Source = source,
                Data = entries
            });

            // A faulted request is logged as a warning. A completed one with a non-success status
            // logs that status.
            MakePostRequest(controllerName, logEntries, tokenSource).ContinueWith(t =>
                                    {
                                        if(t.IsFaulted)
                                        {
                                            if (t.Exception != null)
                                            {
                                                this.Log().Warn("Unable to send server log event", t.Exception);
                                            }
                                            else
                                            {
                                                this.Log().Warn("Unable to send server log event");
                                            }
                                        }
                                        else if(!t.Result.IsSuccessStatusCode)
                                        {
                                            this.Log().Warn("Unable to send server log event: " + t.Result.StatusCode.ToString());
                                        }
                                        // A faulted task has no response to read, so disposal
                                        // happens only on the non-faulted path.
                                        if (!t.IsFaulted) t.Result?.Dispose();
                                    });
        }

        /// <summary>
        /// Serialized as an object whose single "entries" property holds the list.
        /// </summary>
        public class LogEntries
        {
            public LogEntries()
            {
                Entries = new List<LogEntry>();
            }

            /// <summary>
            /// Adds one entry per Bluetooth event, in the order given.
            /// </summary>
            public LogEntries(IEnumerable<BluetoothEventInfo> bluetoothInformationList, DeviceInformationServiceBase deviceInfoService)
                : this()
            {
                foreach (var bluetoothInformation in bluetoothInformationList)
                {
                    Entries.Add(new LogEntry(bluetoothInformation, deviceInfoService));
                }
            }

            [JsonProperty("entries")]
            public List<LogEntry> Entries { get; private set; }
        }

        public class LogEntry
        {
            /// <summary>
            /// Level and source are fixed. An event time of DateTime.MinValue is treated as unset
            /// and replaced by SyncTime.Now, which is local time, while the parameterless
            /// constructor uses SyncTime.UtcNow.
            /// </summary>
            public LogEntry(BluetoothEventInfo bluetoothInfo, DeviceInformationServiceBase deviceInfo)
            {
                Level = LogLevel.Info.ToString();
                Source = "Mobile.BluetoothConnectionInfo";

                if (!bluetoothInfo.EventDateTime.Equals(System.DateTime.MinValue))
                {
                    DateTime = bluetoothInfo.EventDateTime;
                }
                else
                {
                    DateTime = SyncTime.Now;
                }

                Persist = "true";
                var data = new Dictionary<string, object>();
                // Client id, group-ride flag, app SKU, phone type and event are always written.
                // VIN, firmware version and rider id are added only when non-null.
                data[ClientIdKey] = bluetoothInfo.ClientId;
                if (bluetoothInfo.Vin != null)
                {
                    data[VinKey] = bluetoothInfo.Vin;
                }
                data[GroupRideKey] = bluetoothInfo.IsGroupRideOn;
                if (bluetoothInfo.FirmwareVersion != null)
                {
                    data[FirmwareVersionKey] = bluetoothInfo.FirmwareVersion;
                }
                data[AppSkuKey] = AppConfig.AppSku.ToString();
                data[PhoneTypeKey] = deviceInfo.GetDeviceType();
                data[EventKey] = bluetoothInfo.BluetoothEvent;
                if (bluetoothInfo.RiderId != null)
                {
                    data[RiderIdKey] = bluetoothInfo.RiderId;
                }
                Data = data;
            }

            public LogEntry()
            {
                // Reading SyncTime.UtcNow may start a background clock sync if none has succeeded
                // yet.
                DateTime = SyncTime.UtcNow;
            }

            /// <summary>
            /// Keys of the Data dictionary written by the Bluetooth constructor.
            /// </summary>
            const string VinKey = "vin";
            const string GroupRideKey = "groupRideOn";
            const string FirmwareVersionKey = "firmwareVersion";
            const string EventKey = "event";
            const string RiderIdKey = "riderId";
            const string AppSkuKey = "appSku";
            const string PhoneTypeKey = "phoneType";
            const string ClientIdKey = "clientId";

            [JsonProperty("level")]
            public string Level { get; set; }

            [JsonProperty("source")]
            public string Source { get; set; }

            [JsonProperty("persist")]
            public string Persist //Not a bool, needs to be serialized as "true" or "false"
            { get; set; }

            [JsonProperty("data")]
            public Dictionary<string, object> Data { get; set; }

            [JsonProperty("dateTime")]
            public System.DateTime DateTime { get; set; }
        }
    }
}
