/*
 * Connects the app to a vehicle display over a Bluetooth link and exchanges protobuf requests and
 * receipts with it, covering the session, GPS, ride stats, waypoints, tracks and the group-ride
 * leader. The constructor gives StartSessionAsync to the conduit. That method opens the native
 * session and asks for device info. On a Success receipt it refreshes the variable and string
 * helpers and marks the handler connected; otherwise EndSession tears the session down and may
 * schedule one reconnect. Every request passes through SendProtoMessage, which runs one exchange
 * at a time under SyncRoot and sends file uploads, file downloads and plain request/receipt pairs
 * down separate paths. Each frame is a 2-byte type and a 4-byte payload length followed by the
 * payload, and file bodies then travel in chunks of up to 2048 bytes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Timers;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;
using System.Threading;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ProtoBuf;
using System.Xml.Linq;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    using LocationUpdateMessage = DalleVik.Portable.Models.Messages.LocationUpdateMessage;

    /// <summary>
    /// One instance fills the on-road, off-road, group-ride and gauge-data roles, so all of them
    /// share the connection flag, the lock and the timeout counter below.
    /// </summary>
    public class Dortabex2017IviHandler : IDortabex2017IviHandler, IOffRoadDortabexDisplayHandler, IDortabex2017IviHandlerBase, IOnRoadDortabexDisplayHandler, IIviWithGaugeData, IGroupRideDortabexDisplayHandler
    {
        private readonly IBluetoothNativeConduit nativeConduit;
        private readonly IBluetoothDeviceSelector deviceSelector;
        private readonly IEventHub eventHub;
        private readonly IThreadInvocationHelper threadHelper;
        /// <summary>
        /// Set true only after a Success device-info receipt in StartSessionAsync, and cleared by
        /// EndSession and by every failure path there.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// Follows the last successful write of Maps.LeaderTrackEnabled in UpdateLeaderOn, and
        /// EndSession resets it to false.
        /// </summary>
        private bool isLeaderOnDisplay = false;
        /// <summary>
        /// Filled only by GetVehicleVIN, so VIN reads null until that method has succeeded at least
        /// once.
        /// </summary>
        private string vinFromIVI = null!;
        /// <summary>
        /// Set by OnNativeSessionReady.
        /// </summary>
        readonly AutoResetEvent resetHandle = new AutoResetEvent(false);
        /// <summary>
        /// Only EndSession increments this and nothing here lowers it, so at most one delayed
        /// reconnect is ever scheduled per handler instance.
        /// </summary>
        private int retryCount = 0;
        /// <summary>
        /// With post-increment comparison against this value, the third consecutive failed write or
        /// receipt read ends the session.
        /// </summary>
        private int numberOfTimeoutsToAllow = 2;
        /// <summary>
        /// Counts consecutive link failures. A successful write or header read resets it, and so
        /// does the start of each session.
        /// </summary>
        private int numberOfTimeouts = 0;

        /// <summary>
        /// Returned as the VIN outside the Prod environment when the display reports an empty VIN
        /// string.
        /// </summary>
        public static string DisplayPlaceholderVIN { get; } = "2017DORTABEX";

        /// <summary>
        /// When false, both SeekForDeviceAndConnect and StartSessionAsync return without touching
        /// the link.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Raised in the finally block of StartSessionAsync, so it fires whether the handshake
        /// succeeds, fails or throws, but not when the opening guard returns early.
        /// </summary>
        public event EventHandler SessionStartFinished = null!;

        /// <summary>
        /// Raised from EndSession before the disconnected status message is published.
        /// </summary>
        public event EventHandler SessionEnded = null!;

        /// <summary>
        /// Holds the device-info receipt from the last successful session start; EndSession sets it
        /// back to null.
        /// </summary>
        public GetDeviceInfoMessageReceipt DeviceInfo { get; set; } = null!;

        public bool IsConnected
        {
            get { return isConnected; }
        }

        public bool IsLeaderOnDisplay
        {
            get { return isLeaderOnDisplay; }
        }

        public string VIN
        {
            get { return vinFromIVI; }
        }

        /// <summary>
        /// Subscribes to device removal and installs StartSessionAsync as the conduit's
        /// session-start callback, so the conduit drives when a session begins.
        /// </summary>
        public Dortabex2017IviHandler(
            IBluetoothNativeConduit nativeConduit,
            IBluetoothDeviceSelector deviceSelector,
            IEventHub eventHub,
            IThreadInvocationHelper threadHelper)
        {
            this.nativeConduit = nativeConduit;
            this.deviceSelector = deviceSelector;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;

            this.nativeConduit.BluetoothDeviceRemoved += BluetoothDeviceRemoved;
            this.nativeConduit.StartSessionAsync = StartSessionAsync;

            // The lock object must exist before any SendProtoMessage call, because every exchange
            // locks on it.
            SyncRoot = new object();
        }

        /// <summary>
        /// Lock for SendProtoMessage. It keeps request frames, receipts and file chunks from
        /// different callers from interleaving on the single link.
        /// </summary>
        private object SyncRoot { get; set; }

        public bool IsBluetoothOn() => nativeConduit.IsBluetoothOn();

        /// <summary>
        /// Only asks the conduit to look for a device. The session itself is opened later through
        /// the StartSessionAsync callback set in the constructor.
        /// </summary>
        public async Task SeekForDeviceAndConnect()
        {
            if (!IsEnabled)
                return;

            await nativeConduit.AttemptAppStartConnection();
        }

        /// <summary>
        /// Returns early when the handler is disabled, already connected, or the selector rejects
        /// the device. In the already-connected case it republishes a connected status so that
        /// listeners stay in step.
        /// </summary>
        public async Task StartSessionAsync(BluetoothDeviceInfo device)
        {
            if (!IsEnabled || isConnected || !deviceSelector.ShouldSelect(device))
            { 
                if(isConnected)
                {
                    var message = new DortabexBluetoothMessage { IsBluetoothOn = true, IsConnectedToIVI = true };
                    eventHub.Publish(message);
                }

                return;
            }

            try
            {
                // Clears failures left over from an earlier session so they do not count toward
                // ending this one.
                numberOfTimeouts = 0;

                await nativeConduit.StartNativeSessionAsync(device);

                var hardwareMessage = new GetDeviceInfoMessageHandler();
                hardwareMessage.SendMessage.IncludeAllDebugInfo = false;
                // The exchange runs on a background thread because SendProtoMessage blocks on the
                // lock and on synchronous link reads and writes.
                await threadHelper.InvokeOnBackgroundThread(() => SendProtoMessage(hardwareMessage));
                if (hardwareMessage.ReceiptMessage != null && hardwareMessage.ReceiptMessage.Status == MessageStatus.Success)
                {
                    this.DeviceInfo = hardwareMessage.ReceiptMessage;

                    // The helpers are refreshed only after DeviceInfo is stored and before the
                    // connected flag is set.
                    VariableClientHelper.Refresh(this);

                    StringClientHelper.Refresh(this);

                    deviceSelector.SelectedDevice = device;

                    this.isConnected = true;

                    var message = new RideCommandDisplayMessage { IsConnected = true, Text = "Connected!" };
                    eventHub.Publish(message);
                }
                else
                {
                    // A receipt that came back with a non-Success status ends the session without
                    // a retry. No receipt at all ends it with one delayed reconnect attempt.
                    if (hardwareMessage.ReceiptMessage != null)
                    {
                        this.isConnected = false;
                        EndSession(false);
                    }
                    else
                    {
                        this.isConnected = false;
                        EndSession(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during the handshake ends the session without scheduling a
                // reconnect.
                this.isConnected = false;
                EndSession();
            }
            finally
            {
                if (SessionStartFinished != null)
                {
                    SessionStartFinished(this, EventArgs.Empty);
                }
            }
        }

        public void BluetoothDeviceAdded(BluetoothDeviceInfo device)
        {
        }

        /// <summary>
        /// Devices are matched by Name. The removal of any device other than the selected one is
        /// ignored.
        /// </summary>
        public void BluetoothDeviceRemoved(object sender, BluetoothDeviceInfo device)
        {
            if (deviceSelector.SelectedDevice != null && device.Name.Equals(deviceSelector.SelectedDevice.Name))
            {
                EndSession();
                isConnected = false;
            }
        }

        public async Task<string> GetVehicleVIN()
        {
            // If the fetch fails, the previous VIN is returned unchanged, which is null before the
            // first success.
            bool success = await StringClientHelper.Fetch();
            if (success)
            {
                // The VIN's slot index is looked up by name first and then used to read the value.
                int vinIndex = StringClientHelper.GetStringInfo("VIN").Key;
                var vin = StringClientHelper.GetStringValue(vinIndex);
                vinFromIVI = vin;

                // Outside Prod an empty VIN is replaced with DisplayPlaceholderVIN, so callers in
                // test environments still get a usable identifier.
                if (vinFromIVI == string.Empty && AppConfig.Environment != AppEnvironment.Prod)
                    vinFromIVI = DisplayPlaceholderVIN;
            }

            return vinFromIVI;            
        }

        public virtual Task<VehicleData> GetVehicleData()
        {
            // Always throws here; subclasses may override it.
            throw new NotSupportedException();
        }

        public async Task<LocationUpdateMessage> GetGpsUpdate()
        {
            try
            {
                // Fetches fresh values first. The result array follows the order of the names
                // passed, so index 0 is latitude, 2 is GPS time, 3 to 5 are TDOP, HDOP and VDOP, 6
                // is course and 7 is speed.
                await VariableClientHelper.Fetch();
                var result = VariableClientHelper.GetVariables(new[] { "Maps.Latitude", "Maps.Longitude", "NMEA2000.Vessel.Time", "NMEA2000.Vessel.TDOP", "NMEA2000.Vessel.HDOP", "NMEA2000.Vessel.VDOP", "Maps.COG", "SOG" });

                // An empty result means no values were available, and the caller gets null instead
                // of a position.
                if (result.Length == 0)
                    return null;

                double tdop = result[3];
                double hdop = result[4];
                double vdop = result[5];

                var gpsError = ComputeGPSError(hdop, vdop, tdop);
                var gpsTime = ComputeGpsTime(result[2]);

                // Course is taken as radians and speed as kilometers per hour, exactly as the
                // display reports them.
                return new LocationUpdateMessage(LocationSensor.FuriousGPS, gpsTime, gpsError)
                {
                    Position = new Position(result[0], result[1]),
                    Heading = Angle.InRadians((float)result[6]),
                    Speed = Speed.InKilometersPerHour((float)result[7])
                };
            }
            catch (ArgumentException)
            {
                // Lookup failures surface as ArgumentException and are reported to the caller as
                // null rather than thrown.
                return null;
            }
        }      

        /// <summary>
        /// Fetches a named file from the Maps folder and parses it as XML. Any receipt other than
        /// Success yields an empty XDocument with no root element.
        /// </summary>
        public XDocument GetWaypointOrPlannedRideGPXFromDisplay(string fileName)
        {
            GetFileMessageHandler hardwareMessage = new GetFileMessageHandler();            
            hardwareMessage.SendMessage.Name = $"Maps/{fileName}";
            hardwareMessage.SendMessage.Location = FileLocation.eSystemFile;
            // Requests an uncompressed file, but the branch below still decides by the receipt's
            // Compressed flag, so a compressed reply is inflated anyway.
            hardwareMessage.SendMessage.RequestCompressed = false;
            SendProtoMessage(hardwareMessage);
            MemoryStream decompressedFile = new MemoryStream();
            XDocument routeInfo;
            if (hardwareMessage.ReceiptMessage != null && hardwareMessage.ReceiptMessage.Status == MessageStatus.Success)
            {
                if (hardwareMessage.ReceiptMessage.Compressed)
                {
                    using (InflaterInputStream gzip = new InflaterInputStream(hardwareMessage.FileData))
                    {
                        gzip.CopyTo(decompressedFile);
                        // Rewinds after inflating so XDocument.Load reads from the first byte.
                        decompressedFile.Seek(0, SeekOrigin.Begin);
                    }
                }
                else
                {
                    decompressedFile = (MemoryStream)hardwareMessage.FileData;
                }
                // The using block disposes the stream holding the file, whichever branch produced
                // it.
                using (MemoryStream memStream = decompressedFile)
                {
                    routeInfo = XDocument.Load(memStream);
                }
            }
            else
                routeInfo = new XDocument();
            return routeInfo;
        }

        /// <summary>
        /// Decodes the body directly as protobuf without inflating it, and returns an empty
        /// WayPoints when the receipt is not Success.
        /// </summary>
        public WayPoints GetWayPointsFromDisplay()
        {
            GetFileMessageHandler hardwareMessage = new GetFileMessageHandler();
            hardwareMessage.SendMessage.Name = "Maps/WayPointList.pbuff";
            hardwareMessage.SendMessage.Location = FileLocation.eSystemFile;
            SendProtoMessage(hardwareMessage);

            if (hardwareMessage?.ReceiptMessage?.Status == MessageStatus.Success)
            {
                return Serializer.Deserialize<WayPoints>(hardwareMessage.FileData);
            }
                
            return new WayPoints();
        }

        public RouteFile GetPlannedRidesListFromDisplay()
        {
            // Requests the route list uncompressed; GetFile still inflates if the receipt says the
            // data is compressed.
            return GetFile<RouteFile>("Maps/RouteInfoList.pbuff", false);
        }

        /// <summary>
        /// Sends the raw bytes uncompressed as an AddFile. The result is true on a Success receipt
        /// and also when no receipt object exists; an exception leaves it false.
        /// </summary>
        public bool PushPlannedRideToDisplay(byte[] stream, string fileName)
        {
            bool result = false;
            try
            {               
                SetFileMessageHandler hardwareMessage = new SetFileMessageHandler();

                hardwareMessage.FileData = new MemoryStream(stream);
                hardwareMessage.SendMessage.Location = FileLocation.eSystemFile;
                hardwareMessage.SendMessage.Name = $"Maps/{fileName}";
                hardwareMessage.SendMessage.MessageType = SetFileMessageType.AddFile;
                // FileSize must equal the byte count, because UploadFile uses it to size each
                // chunk.
                hardwareMessage.SendMessage.FileSize = stream.Length;

                SendProtoMessage(hardwareMessage);

                if (hardwareMessage.ReceiptMessage != null)
                {
                    result = hardwareMessage.ReceiptMessage.Status == MessageStatus.Success;
                }
                else
                    result = true;
            }
            catch (Exception ex)
            {
            }


            return result;
        }

        public TrackInfo GetRideTracksFromDisplay()
        {
            GetFileMessageHandler hardwareMessage = new GetFileMessageHandler();
            // Returns an empty TrackInfo unless the receipt is Success.
            hardwareMessage.SendMessage.Name = "Maps/TrackInfoList.pbuff";
            hardwareMessage.SendMessage.Location = FileLocation.eSystemFile;
            SendProtoMessage(hardwareMessage);
            if (hardwareMessage?.ReceiptMessage?.Status == MessageStatus.Success)
            {
                return Serializer.Deserialize<TrackInfo>(hardwareMessage.FileData);
            }
            return new TrackInfo();
        }

        public TrackFile GetRideTrackPoints(string uid)
        {
            TrackFile trackFile = new TrackFile();
            GetFileMessageHandler hardwareMessage = new GetFileMessageHandler();
            // The uid is placed straight into the file name; uid "42" requests
            // Maps/TrackFile42.pbuff.
            hardwareMessage.SendMessage.Name = $"Maps/TrackFile{uid}.pbuff";
            hardwareMessage.SendMessage.Location = FileLocation.eSystemFile;
            SendProtoMessage(hardwareMessage);
            if (hardwareMessage?.ReceiptMessage?.Status == MessageStatus.Success)
            {
                trackFile = Serializer.Deserialize<TrackFile>(hardwareMessage.FileData);
            }
            return trackFile;
        }

        /// <summary>
        /// Serializes and deflates the track, then uploads it as Maps/NewTrack.pbuff. Returns the
        /// receipt's Results and FailureReason, with "Null ReceiptMessage" in both when no receipt
        /// came back.
        /// </summary>
        public Tuple<string,string> PushTrackFileToDisplay(TrackFile trackFile)
        {
            // Serialize TrackFile to Memory Stream
            MemoryStream memStream = new MemoryStream();
            Serializer.Serialize<TrackFile>(memStream, trackFile);
            // Rewinds the serialized stream so CopyTo feeds the whole encoding into the deflater.
            memStream.Seek(0, SeekOrigin.Begin);

            // Create a compressed stream
            int decompressedSize = (int)memStream.Length;
            MemoryStream compressedFile = new MemoryStream();
            DeflaterOutputStream gzip = new DeflaterOutputStream(compressedFile);
            memStream.CopyTo(gzip);
            // Finish flushes the remaining compressed bytes into compressedFile so its Length is
            // complete before it is used as FileSize.
            gzip.Finish();

            //Push File to display "Maps/NewTrack.pbuff"
            SetFileMessageHandler hardwareMessage = new SetFileMessageHandler();
            hardwareMessage.FileData = compressedFile;
            hardwareMessage.SendMessage.Compressed = true;
            hardwareMessage.SendMessage.FileSize = (int)hardwareMessage.FileData.Length;
            // The display gets both sizes: FileSize is the compressed length sent on the link, and
            // UncompressedSize is the protobuf length before deflating.
            hardwareMessage.SendMessage.UncompressedSize = decompressedSize;
            hardwareMessage.SendMessage.Location = FileLocation.eSystemFile;
            hardwareMessage.SendMessage.MessageType = SetFileMessageType.AddFile;
            hardwareMessage.SendMessage.Name = "Maps/NewTrack.pbuff"; 
            SendProtoMessage(hardwareMessage);
            var results = hardwareMessage.ReceiptMessage?.Results ?? "Null ReceiptMessage";
            var failureReason = hardwareMessage.ReceiptMessage?.FailureReason ?? "Null ReceiptMessage";
            return new Tuple<string, string>(results, failureReason);
        }

        /// <summary>
        /// Uploads the leader track compressed as Maps/LeaderTrack.pbuff. appendToExisting picks
        /// AppendFile over AddFile, and the receipt outcome is not returned to the caller.
        /// </summary>
        public async Task UpdateLeaderTrack(TrackFile leaderTrack, bool appendToExisting = false)
        {
            await Task.Delay(0);
            MemoryStream memStream = new MemoryStream();
            Serializer.Serialize<TrackFile>(memStream, leaderTrack);
            memStream.Seek(0, SeekOrigin.Begin);
            int decompressedSize = (int)memStream.Length;
            MemoryStream compressedFile = new MemoryStream();
            DeflaterOutputStream gzip = new DeflaterOutputStream(compressedFile);
            memStream.CopyTo(gzip);
            gzip.Finish();

            SetFileMessageHandler hardwareMessage = new SetFileMessageHandler();
            hardwareMessage.FileData = compressedFile;
            hardwareMessage.SendMessage.Compressed = true;
            hardwareMessage.SendMessage.FileSize = (int)hardwareMessage.FileData.Length;
            hardwareMessage.SendMessage.UncompressedSize = decompressedSize;
            hardwareMessage.SendMessage.Location = FileLocation.eSystemFile;
            if(appendToExisting == true)
                hardwareMessage.SendMessage.MessageType = SetFileMessageType.AppendFile;
            else
                hardwareMessage.SendMessage.MessageType = SetFileMessageType.AddFile;
            hardwareMessage.SendMessage.Name = "Maps/LeaderTrack.pbuff";
            SendProtoMessage(hardwareMessage);
        }

        public async Task<bool> UpdateKeepalive()
        {
            // Writes 1 to the heartbeat variable and reports whether the write succeeded.
            return await VariableClientHelper.SetVariable("SPPHeartbeat", 1);
        }

        /// <summary>
        /// Sets Maps.LeaderTrackEnabled to 1 or 0. The local leader flag changes only when the
        /// write succeeds, so a failed write leaves it at its earlier value.
        /// </summary>
        public async Task<bool> UpdateLeaderOn(bool isOn)
        {
            bool result;

            if (isOn)
            {
                result = await VariableClientHelper.SetVariable("Maps.LeaderTrackEnabled", 1);

                if (result)
                {
                    this.isLeaderOnDisplay = true;
                }
            }
            else
            {
                result = await VariableClientHelper.SetVariable("Maps.LeaderTrackEnabled", 0);

                if (result)
                {
                    this.isLeaderOnDisplay = false;
                }
            }

            return result;
        }

        public async Task<RideStatsMessage> GetRideStats()
        {
            // Reads the helper's current values without fetching first, so it reports whatever the
            // last VariableClientHelper.Fetch brought in. Index 8 is DeviceLeaderSelected.
            var result = VariableClientHelper.GetVariables(new[] { "TotalTripDist", "AvgSpeed", "MaxSpeed", "RideTime", "MovingTime", "StopTime", "MinAltitude", "MaxAltitude", "DeviceLeaderSelected" });

            // A null result returns null. An empty result returns zeroed stats that are not
            // published.
            if (result == null)
                return null;

            if (result.Length == 0)
                return new RideStatsMessage { TotalTripDistance = Distance.InMeters(0), AverageSpeed = Speed.InKilometersPerHour(0), MaximumSpeed = Speed.InKilometersPerHour(0), RideTime = TimeSpan.FromSeconds(0), MovingTime = TimeSpan.FromSeconds(0), StopTime = TimeSpan.FromSeconds(0), MinimumAltitude = Distance.InMeters(0), MaximumAltitude = Distance.InMeters(0), LastUpdated = DateTime.Now };

            var stats = new RideStatsMessage
            {
                TotalTripDistance = Distance.InMeters((float)result[0]),
                AverageSpeed = Speed.InKilometersPerHour((float)result[1]),
                MaximumSpeed = Speed.InKilometersPerHour((float)result[2]),
                RideTime = TimeSpan.FromSeconds(result[3]),
                MovingTime = TimeSpan.FromSeconds(result[4]),
                StopTime = TimeSpan.FromSeconds(result[5]),
                MinimumAltitude = Distance.InMeters((float)result[6]),
                MaximumAltitude = Distance.InMeters((float)result[7]),
                LastUpdated = DateTime.Now
            };

            // Stats are published before leader handling, so subscribers see them even if the
            // leader write-back below fails.
            eventHub.Publish(stats);


            // A positive value such as 3 is published as leader 3, and any negative value as -1.
            // Both are then written back to 0 so the same selection is not reported again, and 0
            // publishes nothing.
            int leaderId = (int)result[8];

            if (leaderId > 0)
            {
                var message = new LeaderChangedMessage();
                message.NewLeaderId = leaderId;
                eventHub.Publish(message);

                await VariableClientHelper.SetVariable("DeviceLeaderSelected", 0);
            }
            else if (leaderId < 0)
            {
                var message = new LeaderChangedMessage();
                message.NewLeaderId = -1;
                eventHub.Publish(message);

                await VariableClientHelper.SetVariable("DeviceLeaderSelected", 0);
            }

            return stats;
        }

        /// <summary>
        /// Uploads the buddy list and then blocks the calling thread with Wait until the buddy-beat
        /// variable write completes.
        /// </summary>
        public void UpdateGroupRide(WayPoints appGroupRiders)
        {
            var res = SendWayPoints(appGroupRiders, "Maps/BuddyList.pbuff", SetFileMessageType.AddFile);



            var result = UpdateBuddyBeat();
            result.Wait();

        }

        public bool PushWaypointsToDisplay(WayPoints waypoints)
        {
            var response = SendWayPoints(waypoints, "Maps/WayPointList.pbuff", SetFileMessageType.AddFile);

            // True only when FailureReason is the empty string. A missing receipt gives "Null
            // ReceiptMessage" there, so it counts as failure.
            if (response.Item2.Equals(string.Empty)) return true;
            else return false;
        }


        /// <summary>
        /// Runs one whole exchange under SyncRoot. Exceptions are caught here, so callers learn of
        /// failure only through a null or non-Success ReceiptMessage.
        /// </summary>
        internal void SendProtoMessage(IProtobufferMessageHandler messageHandler)
        {
            lock (SyncRoot)
            {
                try
                {
                    // SetFileMessageHandler and GetFileMessageHandler need extra body transfer
                    // after or around the frame, and every other handler is a single request and
                    // receipt.
                    if (messageHandler is SetFileMessageHandler)
                    {
                        UploadFile(messageHandler as SetFileMessageHandler);
                    }
                    else if (messageHandler is GetFileMessageHandler)
                    {
                        DownloadFile(messageHandler as GetFileMessageHandler);
                    }
                    else
                    {
                        HandleProtoMessage(messageHandler);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        internal void OnNativeSessionReady(object sender, BluetoothDeviceInfo e)
        {
            resetHandle.Set();
        }

        /// <summary>
        /// Attaches the display's seconds-since-midnight UTC to the nearest calendar day. The wrap
        /// keeps the offset within [-43200, 43200). Example: now 00:00:10 UTC and GPS value 86390
        /// give diff 86380, then (86380+129600)%86400-43200 = -20, which is yesterday 23:59:50.
        /// </summary>
        private static DateTime ComputeGpsTime(double secondsSinceMidnightUtc)
        {
            DateTime now = SyncTime.UtcNow;
            double diff = secondsSinceMidnightUtc - now.TimeOfDay.TotalSeconds;
            diff = (diff + 86400 + 43200) % 86400 - 43200;
            return now.AddSeconds(diff);
        }

        /// <summary>
        /// Serializes, deflates and uploads waypoints under the given name and file type, and
        /// returns Results and FailureReason in the same form as PushTrackFileToDisplay.
        /// </summary>
        private Tuple<string, string> SendWayPoints(WayPoints waypoints, string name, SetFileMessageType fileType)
        {
            MemoryStream memStream = new MemoryStream();
            Serializer.Serialize<WayPoints>(memStream, waypoints);
            memStream.Seek(0, SeekOrigin.Begin);
            int decompressedSize = (int)memStream.Length;
            MemoryStream compressedFile = new MemoryStream();
            DeflaterOutputStream gzip = new DeflaterOutputStream(compressedFile);
            memStream.CopyTo(gzip);
            // Finish must run before FileSize reads compressedFile.Length, or the tail of the
            // compressed data would be missing.
            gzip.Finish();
            SetFileMessageHandler hardwareMessage = new SetFileMessageHandler();
            hardwareMessage.FileData = compressedFile;
            hardwareMessage.SendMessage.Compressed = true;
            hardwareMessage.SendMessage.FileSize = (int)hardwareMessage.FileData.Length;
            hardwareMessage.SendMessage.UncompressedSize = decompressedSize;
            hardwareMessage.SendMessage.Location = FileLocation.eSystemFile;
            hardwareMessage.SendMessage.MessageType = fileType;
            hardwareMessage.SendMessage.Name = name;
            SendProtoMessage(hardwareMessage);

            return new Tuple<string, string>(hardwareMessage.ReceiptMessage?.Results ?? "Null ReceiptMessage", hardwareMessage.ReceiptMessage?.FailureReason ?? "Null ReceiptMessage");
        }

        private async Task<bool> UpdateBuddyBeat()
        {
            DateTime time = DateTime.Now;
            // Uses local time, not UTC. Example: 13:05:07 gives (13*60+5)*60+7 = 47107.
            int secondsSinceMidnight = (((time.Hour * 60) + time.Minute) * 60) + time.Second;
            return await VariableClientHelper.SetVariable("buddybeat", secondsSinceMidnight);
        }

        /// <summary>
        /// The root sum of squares of the three DOP values is taken as meters; for example HDOP 3,
        /// VDOP 4 and TDOP 0 give 5.
        /// </summary>
        private Distance ComputeGPSError(double hdop, double vdop, double tdop)
        {
            // Estimates error for temporary HUD display.
            return Distance.InMeters(Math.Sqrt((hdop * hdop + vdop * vdop + tdop * tdop)) * 1.0);
        }

        private T GetFile<T>(string messageName, bool requestCompressed) where T : new()
        {
            GetFileMessageHandler hardwareMessage = new GetFileMessageHandler();
            hardwareMessage.SendMessage.Location = FileLocation.eSystemFile;
            hardwareMessage.SendMessage.Name = messageName;
            hardwareMessage.SendMessage.RequestCompressed = requestCompressed;
            SendProtoMessage(hardwareMessage);
            var result = new T();

            // Only a Success receipt is deserialized. Any other receipt, or none, returns a
            // fresh T.
            if (hardwareMessage.ReceiptMessage != null && hardwareMessage.ReceiptMessage.Status == MessageStatus.Success)
            {
                // The receipt's Compressed flag decides whether to inflate, not the
                // requestCompressed argument.
                if (!hardwareMessage.ReceiptMessage.Compressed)
                {
                    result = Serializer.Deserialize<T>(hardwareMessage.FileData);
                }
                else
                {
                    var memStream = new MemoryStream();
                    using (InflaterInputStream gzip = new InflaterInputStream(hardwareMessage.FileData))
                    {
                        gzip.CopyTo(memStream);
                        // Rewinds the inflated buffer before deserializing, since CopyTo leaves
                        // its position at the end.
                        memStream.Seek(0, SeekOrigin.Begin);
                        result = Serializer.Deserialize<T>(memStream);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clears state and ends the native session, raises SessionEnded and publishes a
        /// Disconnected status. Only when retryConnect is true and no retry has been used does it
        /// schedule one reconnect after 2 seconds.
        /// </summary>
        private void EndSession(bool retryConnect = false)
        {
            isConnected = false;
            nativeConduit.EndNativeSession();
            deviceSelector.SelectedDevice = null;
            DeviceInfo = null;

            if (SessionEnded != null)
            {
                SessionEnded(this, EventArgs.Empty);
            }

            isLeaderOnDisplay = false;

            var message = new RideCommandDisplayMessage();
            message.IsConnected = false;
            message.Text = "Disconnected!";
            eventHub.Publish(message);

            if (retryConnect == true && retryCount < 1)
            {
                retryCount++;
                // The reconnect is fired on a background thread and not awaited, so EndSession
                // returns immediately.
                threadHelper.InvokeOnBackgroundThread(async () =>
                {
                    await Task.Delay(2000);
                    await this.SeekForDeviceAndConnect();
                });
            }
        }

        /// <summary>
        /// Writes the framed request. If the write fails, no receipt is read and the handler's
        /// ReceiptMessage is left as it was.
        /// </summary>
        private void HandleProtoMessage(IProtobufferMessageHandler messageHandler)
        {
            using (var stream = CreateSendStream(messageHandler))
            {
                var successfulWrite = nativeConduit.Write(stream, (int)stream.Length, messageHandler.SendTimeout);

                if (!successfulWrite)
                {
                    // Post-increment compares the old count: failures one and two see 0 and 1, and
                    // the third sees 2 and ends the session.
                    if (numberOfTimeouts++ == numberOfTimeoutsToAllow)
                        EndSession();

                    return;
                }

                numberOfTimeouts = 0;
            }

            HandleReceiptStream(messageHandler);
        }

        /// <summary>
        /// Builds the frame: a ushort type, a zero placeholder, then the payload. The placeholder
        /// is then overwritten with the payload length, so a 10-byte payload gives a 16-byte stream
        /// with 10 stored at offset 2.
        /// </summary>
        private MemoryStream CreateSendStream(IProtobufferMessageHandler handler)
        {
            var stream = new MemoryStream();
            stream.Write(BitConverter.GetBytes((ushort)handler.SendMessageType), 0, 2);
            stream.Write(BitConverter.GetBytes(0), 0, 4);
            handler.SerializeObject(stream);
            stream.Seek(2, SeekOrigin.Begin);
            stream.Write(BitConverter.GetBytes((int)stream.Length - 6), 0, 4);
            // Resets to the start so the conduit writes the frame from the type field.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Reads the 6-byte header in the platform byte order of BitConverter. The payload is read
        /// and deserialized only when its type matches the expected receipt type and the length is
        /// non-negative.
        /// </summary>
        private void HandleReceiptStream(IProtobufferMessageHandler handler)
        {
            byte[] buffer = new byte[6];
            UInt16 messageType = 0;
            int length = 0;

            using (var stream = new MemoryStream(buffer, true) { Position = 0 })
            {
                var successfulRead = nativeConduit.Read(stream, 6, handler.ReceiptTimeout);

                if (!successfulRead)
                {
                    // Header read failures share the same counter as write failures in
                    // HandleProtoMessage.
                    if (numberOfTimeouts++ == numberOfTimeoutsToAllow)
                        EndSession();

                    return;
                }

                numberOfTimeouts = 0;

                messageType = BitConverter.ToUInt16(buffer, 0);
                length = BitConverter.ToInt32(buffer, 2);
            }

            // On a type mismatch the payload bytes are left unread, and the handler's receipt is
            // not set.
            if (messageType == (ushort)handler.ReceiptMessageType && length >= 0)
            {
                using (var stream = new MemoryStream())
                {
                    var successfulRead = nativeConduit.Read(stream, length, handler.ReceiptTimeout);
                    if (successfulRead && messageType == (ushort)handler.ReceiptMessageType)
                    {
                        stream.Seek(0, SeekOrigin.Begin);
                        handler.DeserializeObject(stream);
                    }
                }
            }
        }

        /// <summary>
        /// First exchanges the request and receipt. Only a Success receipt makes it read FileSize
        /// more bytes into FileData, which it creates if the caller left it null.
        /// </summary>
        private void DownloadFile(GetFileMessageHandler getFileMessageHandler)
        {
            var timer = new Stopwatch();
            timer.Start();
            HandleProtoMessage(getFileMessageHandler);
            if (getFileMessageHandler.ReceiptMessage != null && getFileMessageHandler.ReceiptMessage.Status == MessageStatus.Success)
            {
                if (getFileMessageHandler.FileData == null)
                    getFileMessageHandler.FileData = new MemoryStream();
                try
                {
                    // After a Success receipt, the file bytes follow on the link in chunks of up
                    // to 2048. Example: 5000 bytes are read as 2048, 2048 and 904. The first
                    // failed read stops the loop and discards whatever arrived.
                    while (getFileMessageHandler.FileData.Position < getFileMessageHandler.ReceiptMessage.FileSize)
                    {
                        int readLength = Math.Min(2048, getFileMessageHandler.ReceiptMessage.FileSize - (int)getFileMessageHandler.FileData.Position);
                        var successfulRead = nativeConduit.Read(getFileMessageHandler.FileData as MemoryStream, readLength, getFileMessageHandler.ReceiptTimeout);
                        if (!successfulRead)
                        {
                            getFileMessageHandler.FileData = new MemoryStream();
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                // Rewinds so callers deserialize from the start of the downloaded body.
                getFileMessageHandler.FileData.Seek(0, SeekOrigin.Begin);
            }

            timer.Stop();
        }

        /// <summary>
        /// Writes the request frame, then streams the whole body in chunks of up to 2048 bytes, and
        /// only then reads one receipt for the whole upload.
        /// </summary>
        private void UploadFile(SetFileMessageHandler messageHandler)
        {
            using (var stream = CreateSendStream(messageHandler))
            {
                // The result of this write is not checked, and upload writes do not count toward
                // the timeout limit.
                nativeConduit.Write(stream, (int)stream.Length, messageHandler.SendTimeout);
            }

            // Rewinds because callers hand over streams positioned at their end after writing or
            // compressing; without it the loop would send nothing.
            messageHandler.FileData.Seek(0, SeekOrigin.Begin);

            while (messageHandler.FileData.Position < messageHandler.FileData.Length)
            {
                // Chunk size is taken from SendMessage.FileSize, which every caller here sets to
                // the stream's length; for 5000 bytes that gives 2048, 2048 and 904.
                var readLength = Math.Min(2048, messageHandler.SendMessage.FileSize - (int)messageHandler.FileData.Position);

                nativeConduit.Write(messageHandler.FileData as MemoryStream, readLength, messageHandler.SendTimeout);
            }

            HandleReceiptStream(messageHandler);
        }
    }
}
