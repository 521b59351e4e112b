/*
 * Tests the Furious display data handler against an in-memory display that plays the device's side
 * of the Bluetooth link. The display class answers each written frame at once: it builds a receipt
 * frame and feeds it to the handler's OnRead. It also counts device-info and list reads and keeps
 * the last list it was sent. Connected builds a handler over that display and waits until the
 * handler reports ready. The tests check a waypoint push and rereading after a reconnect, and,
 * with their own subclass, that a started UpdateRegulator on the event hub passes on only the
 * tracker updates its filter accepts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.BluetoothFurious;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Ivi.Dortabex.V2016;
using DalleVik.Portable.Models;
using ProtoBuf;
using Xunit;

namespace DalleVik.Tests.Portable.Ivi
{
    public class FuriousDisplayTests
    {
        [Fact]
        public async Task PushingWaypointsReplacesTheDisplaysWaypointList()
        {
            var display = new Display();
            var handler = await Connected(display);

            var camp = new Waypoint { Name = "Camp", GeoCoordinate = new GeoCoordinate(45.5, -93.25) };
            Assert.True(await handler.PushWaypoints(new List<Waypoint> { camp }));

            var sent = display.Sent;
            // The display recorded a full replace of the waypoint list with one row.
            Assert.Equal((ListManagerType.WayPoints, ListUpdateType.Replace, 1), (sent.ListType.Value, sent.UpdateType.Value, sent.Count.Value));
            // Decodes the sent bytes with the same column layout the display reported, so the row
            // must read back as the waypoint's coordinates and name.
            var row = Assert.Single(new FuriousDecoder().DecodeListRows<FuriousPOI>(sent.ListData, 1, new FuriousItemDecoder(Display.Columns(sent.ListType), typeof(FuriousPOI)), sent.Compressed));
            // 45.5 and -93.25 are exact in float, so comparing for equality is exact.
            Assert.Equal((45.5f, -93.25f, "Camp"), (row.Latitude.Value, row.Longitude.Value, row.Description));
        }

        [Fact]
        public async Task AfterTheDisplayReconnectsItsDeviceInfoAndListsAreReadAgain()
        {
            var display = new Display();
            var handler = await Connected(display);
            // IsReady must already hold, so the counts below start from one finished connect.
            Assert.True(handler.IsReady);

            // The first argument is the new state, as GetConnectionStream passes it: the link
            // drops and then comes back.
            handler.StatusChangedHandler(ConnectionState.Disconnected, ConnectionState.Connected);
            handler.StatusChangedHandler(ConnectionState.Connected, ConnectionState.Disconnected);
            // Waits up to 100 × 50 ms = 5 s for the second round of list reads.
            for (var i = 0; i < 100 && display.ListReads < 4; i++)
                await Task.Delay(50);

            // The totals cover both the first connect and the reconnect, so device info and the
            // lists were each read again.
            Assert.Equal((2, 4), (display.DeviceInfoReads, display.ListReads));
        }

        [Fact]
        public async Task AFilteredUpdateRegulatorStartedPassesOnTheUpdatesItAccepts()
        {
            var hub = new EventHub(new Prism.Events.EventAggregator());
            // The hub is registered in the container before the regulator is built and started.
            TinyIoC.TinyIoCContainer.Current.Register<IEventHub>(hub);
            var regulator = new GroupRideOnUpdates();
            regulator.Start();
            try
            {
                // Only the second update has group ride on, so only that update should get through
                // the filter.
                hub.Publish(new TrackerUpdateMessage(new GroupRideStatus { IsGroupRideOn = false }));
                hub.Publish(new TrackerUpdateMessage(new GroupRideStatus { IsGroupRideOn = true }));
                for (var i = 0; i < 100 && regulator.Passed.Count == 0; i++)
                    await Task.Delay(50);
            }
            finally
            {
                // Stopped in finally, so the regulator is stopped even when the wait or a publish
                // throws.
                regulator.Stop();
            }

            Assert.True(Assert.Single(regulator.Passed).Tracker.IsGroupRideOn);
        }

        /// <summary>A regulator of the group ride's tracker updates that takes only those of riders with group ride on.</summary>
        class GroupRideOnUpdates : UpdateRegulator<TrackerUpdateMessage>
        {
            /// <summary>
            /// Collects every message the base class hands to UpdateAndIdle, in the order given.
            /// </summary>
            public readonly List<TrackerUpdateMessage> Passed = new List<TrackerUpdateMessage>();

            /// <summary>
            /// Ten seconds and the filter go to the base class; the filter keeps updates whose
            /// tracker has group ride on.
            /// </summary>
            public GroupRideOnUpdates() : base(TimeSpan.FromSeconds(10), message => message.Tracker.IsGroupRideOn) { }

            protected override Task UpdateAndIdle(TimestampedMessage[] newUpdates)
            {
                Passed.AddRange(newUpdates.Select(update => update.Message));
                return Task.CompletedTask;
            }
        }

        /// <summary>A data handler connected to the display, once it has read what it reads at connect (or after 5 s).</summary>
        static async Task<FuriousDataHandler> Connected(Display display)
        {
            var handler = new FuriousDataHandler(display);
            await handler.SeekForDeviceAndConnect();
            // Polls IsReady every 50 ms, up to 100 times, and returns the handler even if it never
            // gets ready.
            for (var i = 0; i < 100 && !handler.IsReady; i++)
                await Task.Delay(50);
            return handler;
        }

        class Display : DalleVik.Portable.BluetoothLink.BluetoothService, IBluetoothStream
        {
            /// <summary>
            /// Captured at connect, so Reply can feed receipts back into the handler.
            /// </summary>
            IBluetoothHandler handler;
            /// <summary>
            /// The last SetListDataMessage written; it stays null until a list is set.
            /// </summary>
            public FuriousData.SetListDataMessage Sent;
            public int DeviceInfoReads, ListReads;
            public BTDevice Device { get; } = new BTDevice("Furious 7", "7");
            public ConnectionState State { get; private set; }

            /// <summary>
            /// Three columns, 4-byte latitude and longitude floats and a 16-character description,
            /// with at most 20 rows; the test decodes the sent list with this same layout.
            /// </summary>
            public static FuriousData.GetListInfoMessageReceipt Columns(ListManagerType? type) => new FuriousData.GetListInfoMessageReceipt
            {
                Status = MessageStatus.Success, MaxRows = 20, ListType = type, ColumnData = new[]
                {
                    new FuriousData.ColumnInfo { ColumnName = "Latitude", DataType = ListDataType.Float, ColumnWidth = 4 },
                    new FuriousData.ColumnInfo { ColumnName = "Longitude", DataType = ListDataType.Float, ColumnWidth = 4 },
                    new FuriousData.ColumnInfo { ColumnName = "Description", DataType = ListDataType.CharArray, ColumnWidth = 16 },
                },
            };

            public override BTDevice[] GetDevices() => new[] { Device };

            /// <summary>
            /// Sets Connected and notifies the handler, passing the new state and then the old,
            /// before the stream is returned.
            /// </summary>
            protected override IBluetoothStream GetConnectionStream(BTDevice device, IBluetoothHandler handler)
            {
                this.handler = handler;
                State = ConnectionState.Connected;
                handler.StatusChangedHandler(ConnectionState.Connected, ConnectionState.Disconnected);
                return this;
            }

            public bool Disconnect() => true;

            /// <summary>
            /// Frames carry a 6-byte header; the message type is read from the first byte, and the
            /// body starts at offset 6.
            /// </summary>
            public bool Write(byte[] data)
            {
                var body = new MemoryStream(data, 6, data.Length - 6);
                switch ((MessageTypes)data[0])
                {
                    case MessageTypes.GetDeviceInfoMessage:
                        DeviceInfoReads++;
                        return Reply(MessageTypes.GetDeviceInfoMessageReceipt, new FuriousData.GetDeviceInfoMessageReceipt { Status = MessageStatus.Success, VariableMap = new[]
                        {
                            new FuriousData.VariableInfo { Key = 1, Name = "GPS_Latitude" }, new FuriousData.VariableInfo { Key = 2, Name = "GPS_Longitude" },
                        } });
                    case MessageTypes.GetVariableMessage:
                        return Reply(MessageTypes.GetVariableMessageReceipt, new FuriousData.GetVariableMessageReceipt { Status = MessageStatus.Success, CurrentValues = new[]
                        {
                            new FuriousData.VariableCurrentValue { Key = 1, Value = 45 }, new FuriousData.VariableCurrentValue { Key = 2, Value = -93 },
                        } });
                    case MessageTypes.GetListInfoMessage:
                        // Echoes the requested list type, so every list gets the same columns.
                        return Reply(MessageTypes.GetListInfoMessageReceipt, Columns(Serializer.Deserialize<FuriousData.GetListInfoMessage>(body).ListType));
                    case MessageTypes.GetListDataMessage:
                        ListReads++;
                        // Every list reads back empty at version 3; the set receipt below reports
                        // version 4.
                        return Reply(MessageTypes.GetListDataMessageReceipt, new FuriousData.GetListDataMessageReceipt { Status = MessageStatus.Success, RowCount = 0, ListVersion = 3, ListData = new byte[0] });
                    default:
                        // Any other message type is taken to be a list update and kept for the
                        // tests.
                        Sent = Serializer.Deserialize<FuriousData.SetListDataMessage>(body);
                        return Reply(MessageTypes.SetListDataMessageReceipt, new FuriousData.SetListDataMessageReceipt { Status = MessageStatus.Success, NewListVersion = 4 });
                }
            }

            /// <summary>
            /// Builds the reply frame: the type as 2 bytes at offset 0, the body length as 4 bytes
            /// at 2, and the protobuf body from 6, so a 10-byte body gives a 16-byte frame. OnRead
            /// runs before Write returns, so the handler gets its receipt within the same call.
            /// </summary>
            bool Reply<T>(MessageTypes type, T receipt)
            {
                var body = new MemoryStream();
                Serializer.Serialize(body, receipt);
                var frame = new byte[6 + body.Length];
                BitConverter.GetBytes((ushort)type).CopyTo(frame, 0);
                BitConverter.GetBytes((int)body.Length).CopyTo(frame, 2);
                body.ToArray().CopyTo(frame, 6);
                handler.OnRead(frame);
                return true;
            }
        }
    }
}
