/*
 * Simulates a data link without any hardware. Connect marks the link connected, raises
 * LinkStateChanged with a Connected event and starts a timer that repeatedly calls
 * GenerateLinkData. Each call fills the shared LastLinkData and raises NewData with it.
 * UpdateTroubleCode changes that same LastLinkData object, so every NewData event carries the one
 * instance rather than a copy. Disconnect raises Disconnected and disposes of the timer, while the
 * request and message-building methods throw NotImplementedException.
 */
using System.Threading.Tasks;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using System;

namespace DalleVik.Portable.Services
{
    public class FakeLinkDataHandler : ILinkDataHandler
    {
        Timer fakeDataTimer;

        /// <summary>
        /// On every timer tick, each of these ids is written into DataIdToMessageHexString with the
        /// same fixed string.
        /// </summary>
        readonly int[] messageIds = new[]
        {
            61444,
            61445, 
            65132, 
            65253, 
            65265, 
            65266, 
            65276, 
            65126, 
            65127, 
            65515, 
            65473, 
            65524, 
            65534, 
            65535
        };

        Random random = new Random();
        /// <summary>
        /// Starts disconnected with an empty LinkData, so no events fire until Connect is called.
        /// </summary>
        public FakeLinkDataHandler() 
        {
            DeviceName = "FakeAlbeTiaLink (0101)";
            ConnectionState = ConnectionState.Disconnected;
            LastLinkData = new LinkData();
        }

        public event EventHandler<LinkStateChangedEventArgs> LinkStateChanged;

        public bool IsConnected
        {
            get
            {
                return ConnectionState == ConnectionState.Connected;
            }
        }

        public double ReflashPercentComplete { get; set; }

        public string DeviceName { get; set; }

        public ConnectionState ConnectionState { get; set; }

        public LinkData LastLinkData { get; private set; }

        /// <summary>
        /// Acts only when the state is not already Disconnected, so a repeated call raises no
        /// second event; it returns true in both cases.
        /// </summary>
        public bool Disconnect()
        {
            if (ConnectionState != ConnectionState.Disconnected)
            {
                ConnectionState = ConnectionState.Disconnected;

                var eventArgs = new LinkStateChangedEventArgs(LinkEventType.Disconnected, null);
                if (LinkStateChanged != null)
                    LinkStateChanged(this, eventArgs);

                fakeDataTimer.Dispose();
                fakeDataTimer = null;
            }

            return true;
        }
    
        /// <summary>
        /// Returns DeviceName whether or not the state changed.
        /// </summary>
        public string Connect()
        {
            if (ConnectionState != ConnectionState.Connected)
            {
                ConnectionState = ConnectionState.Connected;
                var eventArgs = new LinkStateChangedEventArgs(LinkEventType.Connected, null);
                if (LinkStateChanged != null)
                    LinkStateChanged(this, eventArgs);

                // The null check keeps a second timer from being created; the arguments give the
                // timer 1000 as both its start delay and its period.
                if (fakeDataTimer == null)
                    fakeDataTimer = new Timer(GenerateLinkData, null, 1000, 1000);
            }

            return DeviceName;
        }

        public byte[] BuildCleanMessageArray(string message)
        {
            throw new NotImplementedException();
        }

        public async Task<string> RequestVersion()
        {
            await Task.Delay(0);
            throw new NotImplementedException();
        }

        public async Task<byte[]> RequestMessage(string message, int timeout, int attempts, string successMessage = null)
        {
            await Task.Delay(0);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replaces the trouble code whose Code matches, or appends the code if none matches. It
        /// then adds one to TroubleCodeChanges and raises NewData.
        /// </summary>
        public void UpdateTroubleCode(LinkTroubleCode code)
        {
            var item = LastLinkData;

            var index = item.TroubleCodes.FindIndex(tc => tc.Code == code.Code);
            if (index == -1)
            {
                item.TroubleCodes.Add(code);
            }
            else
            {
                item.TroubleCodes[index] = code;
            }

            item.TroubleCodeChanges++;
            // Next(0, 1024) gives a value from 0 to 1023, so TotalBytes grows by at most 1023 per
            // call.
            item.TotalBytes += random.Next(0, 1024);
            var args = new LinkStateChangedEventArgs(LinkEventType.NewData, item);
            if (LinkStateChanged != null)
                LinkStateChanged(this, args);

            // Blocks the calling thread for 200 ms after subscribers have run.
            Task.Delay(200).Wait();
        }

        /// <summary>
        /// Runs on each timer tick; the state argument passed by Connect is null and is not used
        /// here.
        /// </summary>
        private void GenerateLinkData(object callback)
        {
            var item = LastLinkData;
            foreach (var id in messageIds)
            {
                item.DataIdToMessageHexString[id] = "feed ba5eba11";
            }

            item.PopulateWithGeneratedData();

            item.TotalBytes += random.Next(0, 1024);
            var args = new LinkStateChangedEventArgs(LinkEventType.NewData, item);
            if (LinkStateChanged != null)
                LinkStateChanged(this, args);
            return;
        }
    }
}
