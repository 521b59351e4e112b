/*
 * Keeps a Bluetooth RFCOMM connection to one device on a background thread and reports what
 * happens through Android messages. Connect starts RunConnection with a cancellation token.
 * RunConnection retries TryConnect for up to 60 seconds, then loops over TryRead until the token
 * is cancelled or a read fails. State changes and received bytes are posted to a StreamHandler,
 * which passes them to the IBluetoothHandler on the thread that built the stream. Disconnect
 * cancels the token and closes the socket and streams. CloseAll is called both from RunConnection
 * and from Disconnect, and it shares the socket and stream fields with them.
 */
using System;
using System.IO;
using System.Threading;
using Android.Bluetooth;
using Android.OS;
using Java.Util;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Droid.Bluetooth
{
    /// <summary>
    /// Bluetooth stream for the bluetooth socket
    /// </summary>
    public class AndroidBluetoothStream : IBluetoothStream, IEnableLogger
    {
        /// <summary>
        /// Limit for the whole connect phase, not for each attempt. It is checked before every
        /// attempt, so an attempt already under way can run past it.
        /// </summary>
        public const int ConnectionTimeout = 60; //in Seconds

        /// <summary>
        /// Fixed service UUID used for every RFCOMM socket this class creates.
        /// </summary>
        private static readonly UUID WellKnownUuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        /// <summary>
        /// Guards state, connectingToken and writeStream where they are locked. CloseAll and
        /// RunConnection change the socket and stream fields without taking it.
        /// </summary>
        private readonly object syncRoot = new();

        private BluetoothAdapter adapter;

        /// <summary>
        /// A non-null value means a connection thread is running. RunConnection clears it in its
        /// finally block, so Connect can start again after that thread ends.
        /// </summary>
        private CancellationTokenSource connectingToken;

        /// <summary>
        /// Reused for every read, which caps one Read message at 4096 bytes. TryRead copies out of
        /// it before posting.
        /// </summary>
        private byte[] readBuffer = new byte[4096];

        private Stream readStream;

        private BluetoothSocket socket;

        private ConnectionState state;

        private Handler streamHandler;

        private Stream writeStream;
        private IEventHub eventHub;
        private IThreadInvocationHelper threadHelper;


        /// <summary>
        /// The StreamHandler is created here. Its messages are delivered on the looper of the
        /// thread that calls this constructor, not on the connection thread.
        /// </summary>
        internal AndroidBluetoothStream(BTDevice device, IBluetoothHandler handler, IEventHub eventHub, IThreadInvocationHelper threadHelper)
        {
            Device = device;
            this.streamHandler = new StreamHandler(handler);
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;
        }

        /// <summary>
        /// BTDevice this stream connects to
        /// </summary>
        public BTDevice Device { get; private set; }

        /// <summary>
        /// State of the connection
        /// </summary>
        public ConnectionState State
        {
            get
            {
                lock (syncRoot)
                {
                    return state;
                }
            }
            // Posts StatusChanged with the new state as Arg1 and the old state as Arg2. Setting
            // the same value again posts nothing, so the Connecting set on every retry produces
            // only one message.
            private set
            {
                lock (syncRoot)
                {
                    if (state == value)
                    {
                        return;
                    }

                    this.Log().Debug("THREAD " + Thread.CurrentThread.ManagedThreadId + ": STATE " + state + " -> " + value);
                    var oldstate = state;
                    state = value;
                    streamHandler.ObtainMessage((int)BluetoothMessages.StatusChanged, (int)state, (int)oldstate).SendToTarget();
                }
            }
        }

        /// <summary>
        /// Cancels first so that RunConnection sees the request. The streams are then closed, which
        /// makes a read blocked in TryRead fail and lets the read loop exit. It always returns
        /// true.
        /// </summary>
        public bool Disconnect()
        {
            var message = $"AndroidBluetoothStream:Disconnect";
            this.Log().Debug(message);
            eventHub.Publish(new FuriousDebugMessage(message));

            lock (syncRoot)
            {
                if (connectingToken != null)
                {
                    connectingToken.Cancel();
                }
            }
            CloseAll();
            return true;
        }

        /// <summary>
        /// Returns false when no connection has produced a write stream yet, or after CloseAll
        /// cleared it. Any exception from the write itself reaches the caller.
        /// </summary>
        public bool Write(byte[] data)
        {
            lock (syncRoot)
            {
                if (writeStream == null)
                {
                    return false;
                }

                writeStream.Write(data, 0, data.Length);
            }
            return true;
        }


        /// <summary>
        /// Calls made while a connection thread is still running are ignored, because
        /// connectingToken is then non-null. The adapter is stored for RunConnection and TryConnect
        /// to use.
        /// </summary>
        internal void Connect(BluetoothAdapter bluetoothAdapter)
        {
            lock (syncRoot)
            {
                if (connectingToken == null)
                {
                    var message=$"AndroidBluetoothStream:Connect";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                    adapter = bluetoothAdapter;
                    connectingToken = new CancellationTokenSource();
                    threadHelper.InvokeOnBackgroundThread(RunConnection, connectingToken.Token);

                    this.Log().Debug($"AndroidBluetoothStream:Connect _RunConnection");
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));

                }
            }
        }
    
        /// <summary>
        /// Closes in order: read stream, write stream, socket. A failure to close one still lets
        /// the others close. Each field is set to null either way, so calling this twice is
        /// harmless.
        /// </summary>
        private void CloseAll()
        {
            var message =$"AndroidBluetoothStream:_Closeall";
            this.Log().Debug(message);
            eventHub.Publish(new FuriousDebugMessage(message));
            if (readStream != null)
            {
                try
                {
                    readStream.Close();
                    message = $"AndroidBluetoothStream:readstream.Close";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                }
                catch (Exception)
                {
                    
                    message = $"AndroidBluetoothStream:readstream.Close Exception";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                }
                readStream = null;
            }

            if (writeStream != null)
            {
                try
                {
                    writeStream.Close();
                    message=$"AndroidBluetoothStream:writeStream.Close";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                }
                catch (Exception)
                {

                    message = $"AndroidBluetoothStream:writestream.Close Exception";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                }

                writeStream = null;
            }

            if (socket != null)
            {
                try
                {
                    socket.Close();
                    message = $"AndroidBluetoothStream:socket.Close";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                }
                catch (Exception)
                {
                    message = $"AndroidBluetoothStream:socket.Close Exception";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                }

                socket = null;
            }
           
        }

 
        /// <summary>
        /// Runs on the background thread. It returns true when it ends because of cancellation and
        /// false on timeout or read failure. The finally block always cleans up and leaves the
        /// state Disconnected.
        /// </summary>
        private bool RunConnection()
        {
            var message =$"AndroidBluetoothStream:T#{Thread.CurrentThread.ManagedThreadId} START";
            this.Log().Debug(message);
            eventHub.Publish(new FuriousDebugMessage(message));
            // Device.Id is passed to GetRemoteDevice as the device address.
            var device = adapter.GetRemoteDevice(Device.Id);
            try
            {
                var dt = DateTime.Now;

                do
                {
                    message =$"AndroidBluetoothStream:T#{Thread.CurrentThread.ManagedThreadId}: Timeout: {(DateTime.Now - dt).TotalSeconds}";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                    // For example, after repeated failed attempts, the first check that finds more
                    // than 60 seconds elapsed posts Timeout and returns false without another
                    // attempt.
                    if ((DateTime.Now - dt).TotalSeconds > ConnectionTimeout)
                    {
                        streamHandler.ObtainMessage((int)BluetoothMessages.Timeout).SendToTarget();
                        return false;
                    }
                    else
                    {
                        State = ConnectionState.Connecting;

                        // Throws away the socket and streams left by a failed previous attempt
                        // before the next one creates new ones.
                        CloseAll();

                        // TryConnect returns false on cancellation, so the loop comes back here,
                        // and this check turns that into a clean exit.
                        if (connectingToken.IsCancellationRequested)
                        {
                            message =$"AndroidBluetoothStream: Cancel requested: _Run.1";
                            this.Log().Debug(message);
                            eventHub.Publish(new FuriousDebugMessage(message));
                            return true;
                        }

                    }

                } while (!TryConnect(device));



                // Covers a cancellation that arrives after TryConnect has already succeeded.
                if (connectingToken.IsCancellationRequested)
                {
                    message=$"AndroidBluetoothStream: Cancel requested: _Run.2";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                    return true;
                }

                State = ConnectionState.Connected;
                try
                {
                    // Sets a 2000 ms read timeout only when the stream supports it. A failure here
                    // is only logged, and reading goes on without a timeout.
                    if (readStream.CanTimeout)
                    {
                        readStream.ReadTimeout = 2000;
                    }
                }
                catch (Exception ex)
                {
                    message =$"AndroidBluetoothStream: ReadTimeout Failure: {ex}";
                    this.Log().Debug(message);
                    eventHub.Publish(new FuriousDebugMessage(message));
                }
                do
                {
                    byte[] data;
                    // A failed read ends the thread. It counts as a normal exit (true) only when
                    // Disconnect has cancelled the token.
                    if (!TryRead(out data))
                    {
                        if (connectingToken.IsCancellationRequested)
                        {
                            return true;
                        }
                        return false;
                    }

                    streamHandler.ObtainMessage((int)BluetoothMessages.Read, data).SendToTarget();

                    // dt is not read again after the connect loop.
                    dt = DateTime.Now;
                } while (!connectingToken.IsCancellationRequested);

                message =$"AndroidBluetoothStream: Cancel requested: _Run.4";
                this.Log().Debug(message);
                eventHub.Publish(new FuriousDebugMessage(message));

                return true;
            }
            finally
            {
                CloseAll();
                State = ConnectionState.Disconnected;
                connectingToken = null;

                message =$"AndroidBluetoothStream: T#{Thread.CurrentThread.ManagedThreadId} END";
                this.Log().Debug(message);
                eventHub.Publish(new FuriousDebugMessage(message));
            }
        }

        /// <summary>
        /// Returns false on any failure or on cancellation. It leaves a possibly created socket in
        /// the field, and the caller's next CloseAll closes it.
        /// </summary>
        private bool TryConnect(BluetoothDevice device)
        {
            var message = $"AndroidBluetoothStream: _TryConnect";
            this.Log().Debug(message);
            eventHub.Publish(new FuriousDebugMessage(message));
            try
            {
                socket = device.CreateRfcommSocketToServiceRecord(WellKnownUuid);
                message = $"AndroidBluetoothStream: device.CreateRfcommSocket";
                this.Log().Debug(message);
                eventHub.Publish(new FuriousDebugMessage(message));
            }
            catch (Java.IO.IOException)
            {
                message = $"AndroidBluetoothStream: device.CreateRfcommSocket failed Exception";
                this.Log().Debug(message);
                eventHub.Publish(new FuriousDebugMessage(message));
                return false;
            }

            if (connectingToken.IsCancellationRequested)
            {
                message = $"AndroidBluetoothStream: Cancel requested: _TryConnect";
                this.Log().Debug(message);
                eventHub.Publish(new FuriousDebugMessage(message));
                return false;
            }

            // Device discovery is stopped before connecting, because a running discovery would
            // compete with the connection attempt.
            adapter.CancelDiscovery();
            message = $"AndroidBluetoothStream: adapter.CancelDiscovery";
            this.Log().Debug(message);
            eventHub.Publish(new FuriousDebugMessage(message));

            try
            {
                // Blocks until the connection succeeds or throws IOException.
                socket.Connect();
                message = $"AndroidBluetoothStream: socket.Connect";
                this.Log().Debug(message);
                eventHub.Publish(new FuriousDebugMessage(message));
            }
            catch (Java.IO.IOException)
            {
                message = $"AndroidBluetoothStream: socket.Connect failed Exception";
                this.Log().Debug(message);
                eventHub.Publish(new FuriousDebugMessage(message));
                return false;
            }

            Stream inputStream = null;
            Stream outputStream = null;
            try
            {
                inputStream = socket.InputStream;
                outputStream = socket.OutputStream;
            }
            catch (Java.IO.IOException)
            {
                message = $"AndroidBluetoothStream: read and write streams fail Exception";
                this.Log().Debug(message);
                eventHub.Publish(new FuriousDebugMessage(message));
                return false;
            }

            // The streams are stored only when both are present, so Write and TryRead never see a
            // half-set pair from this method.
            if (inputStream == null || outputStream == null)
            {
                return false;
            }

            readStream = inputStream;
            writeStream = outputStream;

            message = $"AndroidBluetoothStream: got read and write streams";
            this.Log().Debug(message);
            eventHub.Publish(new FuriousDebugMessage(message));
            return true;
        }

        /// <summary>
        /// Blocks on the read stream. On success, data holds exactly the bytes read. On end of
        /// stream or IOException it returns false with data left null.
        /// </summary>
        private bool TryRead(out byte[] data)
        {
            data = null;

            try
            {
                var len = readStream.Read(readBuffer, 0, readBuffer.Length);
                // A count of zero or less means the stream has ended.
                if (len <= 0)
                {
                    return false;
                }

                // The bytes are copied because the message is handled later on another thread
                // while readBuffer is refilled. For example, a read of 12 bytes posts a new
                // 12-byte array.
                data = new byte[len];

                for (var i = 0; i < len; i++)
                {
                    data[i] = readBuffer[i];
                }
                return true;
            }
            catch (Java.IO.IOException)
            {
                var message = "AndroidBluetoothStream: ConnectedThread error: ";
                this.Log().Debug(message);
                eventHub.Publish(new FuriousDebugMessage(message));
                return false;
            }
        }
    }


    /// <summary>
    /// Passes messages from the connection thread to the IBluetoothHandler on the looper that was
    /// current when it was constructed.
    /// </summary>
    internal class StreamHandler : Handler, IEnableLogger
    {
        private IBluetoothHandler bluetoothHandler;

        /// <summary>
        /// Looper.MyLooper() is the looper of the constructing thread, which is where HandleMessage
        /// runs.
        /// </summary>
        public StreamHandler(IBluetoothHandler handler) : base(Looper.MyLooper())
        {
            bluetoothHandler = handler;
        }

        /// <summary>
        /// Only StatusChanged, Read and Failure are passed on. Other message codes, including the
        /// Timeout that RunConnection posts, go to the default branch and do nothing.
        /// </summary>
        public override void HandleMessage(Message msg)
        {
            switch ((BluetoothMessages)msg.What)
            {
                case BluetoothMessages.StatusChanged:
                    var bNewState = (ConnectionState)msg.Arg1;
                    var bOldState = (ConnectionState)msg.Arg2;
                    this.Log().Debug("T#" + Thread.CurrentThread.ManagedThreadId + ": STATE " + bOldState + " -> " + bNewState);
                    bluetoothHandler.StatusChangedHandler(bNewState, bOldState);
                    break;
                case BluetoothMessages.Read:
                    // The array in Obj is the copy made by TryRead, so the receiver can keep it.
                    var buffer = (byte[])msg.Obj;
                    bluetoothHandler.OnRead(buffer);
                    break;
                case BluetoothMessages.Failure:
                    bluetoothHandler.OnConnectFailure();
                    break;
                default:
                    break;
            }
        }
    }
}
