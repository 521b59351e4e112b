/*
 * Connects to the first paired Bluetooth device whose name starts with either Furious prefix and
 * talks to it through a request/receipt exchange. OnRead feeds incoming bytes to the decoder,
 * which fills the shared furiousData and yields packets. Each packet is raised on PacketProcessed,
 * where RequestMessage waits for the next receipt. Requests are serialized by signalRequest, which
 * opens only after StatusChangedHandler sees Connected. That handler then reads the device info,
 * position, buddies and waypoints in order. List reads and writes go through a per-list item
 * decoder cached in types, which also carries the last known list version.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Ivi.Dortabex.V2016;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BTDevice = DalleVik.Portable.Bluetooth.BTDevice;
using IBluetoothHandler = DalleVik.Portable.Bluetooth.IBluetoothHandler;
using LocationUpdateMessage = DalleVik.Portable.Models.Messages.LocationUpdateMessage;

namespace DalleVik.Portable.BluetoothFurious
{
    public class FuriousDataHandler : IBluetoothHandler, IDortabex2016IviHandler, IEnableLogger
    {
        /// <summary>
        /// Device names are matched case-insensitively against the start of the name, so
        /// "furious-123" matches as well as "Furious 123".
        /// </summary>
        private const string FuriousPrefix1 = "PowerVision";
        private const string FuriousPrefix2 = "Furious";

        /// <summary>
        /// Sent in the GetDeviceInfo request issued right after the connection is established.
        /// </summary>
        private const string FuriousUnlockKey = "YOUR-FURIOUS-UNLOCK-KEY";

        private readonly FuriousDecoder decoder = new FuriousDecoder();

        /// <summary>
        /// Guards the second Disconnected check in Connect.
        /// </summary>
        private object syncConnect = new object();

        private BluetoothService service;
        private BTDevice bluetoothDevice;

        /// <summary>
        /// Replaced by Connect for each new device and passed by ref to the decoder, which may swap
        /// it; holds DeviceInfo, Buddies, Waypoints and BytesRead.
        /// </summary>
        private FuriousData furiousData = new FuriousData();

        /// <summary>
        /// Item decoders keyed by list type, filled lazily by GetListInfo and reused for every
        /// later read or write of that list.
        /// </summary>
        private Dictionary<ListManagerType, FuriousItemDecoder> types = new Dictionary<ListManagerType, FuriousItemDecoder>();

        private ConnectionState connectionState;


        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event EventHandler<FuriousStateChangedEventArgs> StateChanged = (a, b) => { };
        /// <summary>
        /// Raised once per decoded packet from OnRead; RequestMessage subscribes here to catch
        /// receipts.
        /// </summary>
        private event EventHandler<FuriousPacket> PacketProcessed = (a, b) => { };
        /// <summary>
        /// Starts at zero with a maximum of one, so every RequestMessage blocks until
        /// StatusChangedHandler reports Connected and releases it; after that only one request is in
        /// flight at a time.
        /// </summary>
        private SemaphoreSlim signalRequest = new SemaphoreSlim(0, 1);

        /// <summary>
        /// The handler starts disconnected and not ready; the device is chosen later by Connect.
        /// </summary>
        public FuriousDataHandler(BluetoothService service)
        {
            this.service = service;
            this.connectionState = ConnectionState.Disconnected;

            this.bluetoothDevice = null;
            this.IsReady = false;
        }

        public ConnectionState ConnectionState => this.connectionState;

        public bool IsEnabled { get; set; } = true;

        public bool IsConnected
        {
            get
            {
                return (this.connectionState == ConnectionState.Connected);
            }
        }

        private bool isReady;

        public bool IsReady
        {
            get
            {
                return this.isReady;
            }
            private set
            {
                this.isReady = value;
            }
        }

        /// <summary>
        /// Returns "Name(Id)" of the device it chose, or an empty string when already connected or
        /// when no device name matches. The state is not changed here; it changes only when the
        /// service calls StatusChangedHandler.
        /// </summary>
        public string Connect()
        {
            this.Log().Info("FuriousBT: Connecting...");
            var retval = string.Empty;

            if (this.connectionState == ConnectionState.Disconnected)
            {
                // The device list is fetched before taking the lock, and the state is checked
                // again once the lock is held.
                BTDevice[] devices = this.service.GetDevices();

                lock (this.syncConnect)
                {
                    if (this.connectionState == ConnectionState.Disconnected)
                    {
                        bool found = false;

                        foreach (var device in devices)
                        {
                            if (device.Name.StartsWith(FuriousPrefix1, StringComparison.OrdinalIgnoreCase) ||
                                device.Name.StartsWith(FuriousPrefix2, StringComparison.OrdinalIgnoreCase))
                            {
                                this.bluetoothDevice = device;
                                // Fresh data per device, so bytes, lists and device info from an
                                // earlier device are not carried over.
                                this.furiousData = new FuriousData();
                                this.service.Connect(device, this);
                                found = true;
                         
                                retval = device.Name + "(" + device.Id + ")";

                                this.Log().Info("FuriousBT: Connect " + retval );
                             
                                // Only the first matching device is used.
                                break;
                            }
                        }

                        if (!found)
                        {
                            // Raises StateChanged with ConnectFailure when no name matched.
                            this.OnConnectFailure();
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Runs Connect on the thread pool; when disabled it completes at once with an empty string
        /// and does nothing.
        /// </summary>
        public Task<string> SeekForDeviceAndConnect() => this.IsEnabled ? Task.Run(this.Connect) : Task.FromResult(string.Empty);

        public bool Disconnect()
        {
            // Uses whatever device Connect last stored; before any Connect this is null.
            return this.service.Disconnect(this.bluetoothDevice);
        }

        public void OnConnectFailure()
        {
            this.StateChanged(this, new FuriousStateChangedEventArgs(FuriousEventType.ConnectFailure));
        }

        public void OnRead(byte[] data)
        {
            this.Log().Debug("BT Read: " + LinkDecoder.Bin2Hex(data));
            // The decoder may return several packets from one read, or none if the bytes end
            // mid-packet.
            FuriousPacket[] packets = this.decoder.ProcessData(data, ref this.furiousData);

            foreach (FuriousPacket packet in packets)
            {
                // Raising the packets before the NewData event lets a pending RequestMessage
                // receive its receipt first.
                this.PacketProcessed(this, packet);
            }

            // updating the number of bytes read by the decoder
            this.furiousData.BytesRead += data.Length;

            // Listeners get the shared FuriousData instance itself, with MessageTypes.NoMessage.
            var eventArgs = new FuriousStateChangedEventArgs(FuriousEventType.NewData, this.furiousData, MessageTypes.NoMessage);
            this.StateChanged(this, eventArgs);
        }

        public void Write(byte[] data)
        {
            this.Log().Debug("BT Write: " + LinkDecoder.Bin2Hex(data));
            this.service.Write(this.bluetoothDevice, data);
        }

        /// <summary>
        /// Called by the service on every link state change; the new state is stored before
        /// anything else, so IsConnected reads it at once.
        /// </summary>
        public void StatusChangedHandler(ConnectionState newState, ConnectionState oldState)
        {
            this.connectionState = newState;

            if (newState == ConnectionState.Connected)
            {
                // Runs on a worker so StatusChangedHandler returns and raises StateChanged right away;
                // the steps inside are strictly ordered, and IsReady only becomes true if all of
                // them finish without throwing.
                Task.Run(async () =>
                {
                    // determining the device info, geo position, then buddies and waypoints
                    this.Log().Info("FuriousBT: Connected");

                    // initial message can be sent now that we are connected
                    if (this.signalRequest.CurrentCount == 0)
                    {
                        // The semaphore has a maximum of one, so releasing when the count is
                        // already one, as can happen on reconnect, would throw; the check avoids
                        // that.
                        this.signalRequest.Release();
                    }

                    var requestGeoInfo = new FuriousData.GetDeviceInfoMessage()
                    {
                        UnlockKey = FuriousUnlockKey
                    };
                    // Must come first, since GetPosition looks up its variable keys in
                    // furiousData.DeviceInfo.
                    var receipt = await RequestMessage(requestGeoInfo);

                    var location = await GetPosition();
                    this.Log().Info("Furious Position: " + location);

                    // get buddies and waypoints

                    this.furiousData.Buddies = await GetFreshList<FuriousPOI>(ListManagerType.BuddyList);
                    this.Log().Info("Furious Buddies: " + string.Join(",", this.furiousData.Buddies));

                    this.furiousData.Waypoints = await GetFreshList<FuriousPOI>(ListManagerType.WayPoints);
                    this.Log().Info("Furious Waypoints: " + string.Join(",", this.furiousData.Waypoints));

                    // If we get to this point and we have received the GetDeviceInfo, we should be ready
                    this.IsReady = true;


                });
            }

            // The cast goes by numeric value, so each ConnectionState maps to the FuriousEventType
            // with the same underlying number.
            var eventArgs = new FuriousStateChangedEventArgs((FuriousEventType)newState);
            this.StateChanged(this, eventArgs);
        }

        /// <summary>
        /// Reads the rows of the given list from the device.
        /// GetListInfoMessage returns the type of the data elements
        /// GetListDataMessage returns the rows.
        /// </summary>
        public async Task<T[]> GetFreshList<T>(ListManagerType listType) where T : new()
        {
            // The first call for a list asks the device for its layout; later calls reuse the
            // cached decoder.
            var info = await GetListInfo<T>(listType);

            bool compressed = true;
            var getList = new FuriousData.GetListDataMessage()
            {
                ListType = listType,
                StartRow = 0,
                Count = info.Receipt.MaxRows,
                Compressed = compressed
            };
            // Asks for MaxRows rows from row 0. The receipt's RowCount, not MaxRows, decides how
            // many rows are decoded, and a null RowCount gives an empty array.
            var receipt = (FuriousData.GetListDataMessageReceipt)await RequestMessage(getList);

            // at this point, we have the list info and the list rows count. Next step, decode the rows
            info.LastVersion = receipt.ListVersion;

            return this.decoder.DecodeListRows<T>(receipt.ListData, receipt.RowCount ?? 0, info, compressed);
        }

        /// <summary>
        /// Throws ArgumentException from GetVariableKey when the device info has no latitude or
        /// longitude variable.
        /// </summary>
        public async Task<GeoCoordinate> GetPosition()
        {
            // Get the correct GPS command
            int latitudeKey = GetVariableKey("latitude"), longitudeKey = GetVariableKey("longitude");

            // send the msg and return the actual position
            var message = new FuriousData.GetVariableMessage()
            {
                VariableList = new int[] { latitudeKey, longitudeKey },
            };
            var receipt = (FuriousData.GetVariableMessageReceipt)await RequestMessage(message);

            var currentValues = receipt.CurrentValues;
            // Values come back in the order of VariableList, so index 0 is latitude and 1 is
            // longitude.
            double latitude = currentValues[0].Value.Value;
            double longitude = currentValues[1].Value.Value;

            return new GeoCoordinate(latitude, longitude);
        }

        /// <summary>
        /// Returns null only for the ArgumentException of a missing variable key; other failures
        /// still propagate. The reading is stamped with the current sync time and a zero distance.
        /// </summary>
        public async Task<LocationUpdateMessage> GetGpsUpdate()
        {
            try
            {
                var position = await this.GetPosition();
                return new LocationUpdateMessage(LocationSensor.FuriousGPS, SyncTime.UtcNow, Distance.InMeters(0)) { Position = new Position(position.Latitude, position.Longitude) };
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes latitude and longitude in one SetVariable request with SaveAll set to 1, and
        /// returns true only for a Success status.
        /// </summary>
        public async Task<bool> SetPosition(GeoCoordinate location)
        {
            // Get the correct GPS command
            int latitudeKey = GetVariableKey("latitude"), longitudeKey = GetVariableKey("longitude");

            // send the msg with the new position
            var message = new FuriousData.SetVariableMessage()
            {
                VariableList = new FuriousData.VariableNewValue[]
                {
                    new FuriousData.VariableNewValue() { Key = latitudeKey, Value = location.Latitude },
                    new FuriousData.VariableNewValue() { Key = longitudeKey, Value = location.Longitude }
                },
                SaveAll = 1
            };
            var receipt = (FuriousData.SetVariableMessageReceipt)await RequestMessage(message);

            return receipt.Status == MessageStatus.Success;
        }

        /// <summary>
        /// Replaces the list on the device with the given rows.
        /// </summary>
        public async Task<FuriousData.SetListDataMessageReceipt> UpdateList<T>(IList<T> newList, ListManagerType listType,
            ListUpdateType updateType, int start = 0, bool save = false) where T : new()
        {
            // The element type T is used only if this list has no cached item decoder yet.
            var info = await GetListInfo<T>(listType);

            // Uses the version cached from the last read or write, and asks the device only when
            // none is known.
            int? currVersion = info.LastVersion ?? await this.GetListVersion(listType);

            bool compressed = true;
            var bytes = this.decoder.EncodeListRows<T>(newList, info, compressed);

            // Send it
            var setList = new FuriousData.SetListDataMessage()
            {
                ListType = listType,
                ListVersion = currVersion,
                StartRow = start,
                Count = newList.Count,
                Compressed = compressed,
                UpdateType = updateType,
                ListData = bytes,
                SaveList = save
            };

            // Rows are written from start, and Count is the number of rows given.
            var setListReceipt = (FuriousData.SetListDataMessageReceipt)await this.RequestMessage(setList);

            // the device only accepts the wayPoint list if we send it twice, use the new version on the second attempt
            if (setListReceipt.Status != MessageStatus.Success)
            {
                // get a new version and retry
                setList.ListVersion = await GetListVersion(listType);

                setListReceipt = (FuriousData.SetListDataMessageReceipt)await this.RequestMessage(setList);
            }

            // The version from the receipt is cached on the shared item decoder, so the next
            // UpdateList for this list sends it without asking the device.
            info.LastVersion = setListReceipt.NewListVersion;

            return setListReceipt;
        }

        /// <summary>
        /// Always rereads the device list. Null coordinates become 0 and Description becomes the
        /// waypoint name.
        /// </summary>
        public async Task<IList<Waypoint>> PullWaypoints(IList<Waypoint> phoneWaypoints, Deconflicter<Waypoint> deconflicter = null)
        {
            this.furiousData.Waypoints = await this.GetFreshList<FuriousPOI>(ListManagerType.WayPoints);
            return this.furiousData.Waypoints.Select(p => new Waypoint { Name = p.Description, GeoCoordinate = new GeoCoordinate(p.Latitude ?? 0, p.Longitude ?? 0) }).ToList();
        }

        public async Task<bool> PushWaypoints(IList<Waypoint> phoneWaypoints, Deconflicter<Waypoint> deconflicter = null)
        {
            // Coordinates are narrowed from double to float to fit FuriousPOI.
            var points = phoneWaypoints.Select(w => new FuriousPOI { Latitude = (float)w.GeoCoordinate.Latitude, Longitude = (float)w.GeoCoordinate.Longitude, Description = w.Name }).ToList();
            // Replaces the whole waypoint list on the device and reports true only for a Success
            // status.
            return (await this.UpdateList(points, ListManagerType.WayPoints, ListUpdateType.Replace)).Status == MessageStatus.Success;
        }

        /// <summary>
        /// These members are not async, so NotSupportedException is thrown at the call itself
        /// rather than from a returned task.
        /// </summary>
        public Task<List<string>> PullTrackNames() => throw new NotSupportedException();

        public Task<IList<RideRecording>> PullTracksWithPositionDetails(IList<RideRecording> phoneTracks, IProgress<int> progress, Deconflicter<RideRecording> deconflicter = null) => throw new NotSupportedException();

        public Task<bool> PushTracks(IList<RideRecording> phoneRides, IProgress<int> progress, Deconflicter<RideRecording> deconflicter = null) => throw new NotSupportedException();

        public Task UpdateRideStats() => throw new NotSupportedException();

        /// <summary>
        /// The decoder is built from the GetListInfo receipt together with typeof(T), and is cached
        /// under listType only.
        /// </summary>
        private async Task<FuriousItemDecoder> GetListInfo<T>(ListManagerType listType)
        {
            FuriousItemDecoder retval;

            if (!this.types.TryGetValue(listType, out retval))
            {
                var getListInfo = new FuriousData.GetListInfoMessage()
                {
                    ListType = listType,
                };
                var infoReceipt = (FuriousData.GetListInfoMessageReceipt)await RequestMessage(getListInfo);

                retval = new FuriousItemDecoder(infoReceipt, typeof(T));

                this.types[listType] = retval;
            }

            return retval;
        }

        /// <summary>
        /// Returns the key of the first variable whose name contains variableName, ignoring case,
        /// so "latitude" also matches a longer name that includes it. Before throwing, it logs the
        /// names that are available.
        /// </summary>
        private int GetVariableKey(string variableName)
        {
            var variable = this.furiousData.DeviceInfo.VariableMap.FirstOrDefault(v => v.Name.ToLower().Contains(variableName.ToLower()));

            if (variable == null)
            {
                this.Log().Error("Unrecognized variable name: " + variableName);
                this.Log().Error("Available variables: " + string.Join(", ", this.furiousData.DeviceInfo.VariableMap.Select(v => v.Name)));
                throw new ArgumentException("Unrecognized variable name: " + variableName);
            }

            return variable.Key.Value;
        }

        /// <summary>
        /// Asking for zero rows, uncompressed, returns only the current version.
        /// </summary>
        private async Task<int?> GetListVersion(ListManagerType listType)
        {
            // Send GetList with row count = 0. This is the quickest way to get the new version
            var getList = new FuriousData.GetListDataMessage()
            {
                ListType = listType,
                StartRow = 0,
                Count = 0,
                Compressed = false
            };

            var receipt = (FuriousData.GetListDataMessageReceipt)await this.RequestMessage(getList);

            return receipt.ListVersion;
        }

        #region Commands
        /// <summary>
        /// Every device call funnels through here. It waits for the semaphore, subscribes to
        /// PacketProcessed, writes the encoded request and returns the first receipt packet that
        /// arrives, whatever request it answers. There is no timeout: the call completes only when
        /// a receipt arrives.
        /// </summary>
        private async Task<IFuriousReceipt> RequestMessage<T>(T request) where T : IFuriousRequest
        {
            // lets wait for the signal from the device to be ready
            await this.signalRequest.WaitAsync();

            var signalReceipt = new TaskCompletionSource<IFuriousReceipt>();

            // Setup the event to wait for the receipt
            EventHandler<FuriousPacket> wait = (_, packet) =>
            {
                var receipt = packet.Argument as IFuriousReceipt;
                if (receipt != null)
                {
                    signalReceipt.SetResult(receipt);
                }
            };

            try
            {
                // The handler is attached before the write, so a receipt decoded right after the
                // write is still caught.
                this.PacketProcessed += wait;

                var raw = FuriousDecoder.MakeRequest(request);
                this.Write(raw);

                return await signalReceipt.Task;
            }
            finally
            {
                // Runs even when Write throws, so the handler is detached and the next request can
                // go.
                this.PacketProcessed -= wait;

                // releasing the connection semaphore
                this.signalRequest.Release();
            }
        }
        #endregion
    }
}
