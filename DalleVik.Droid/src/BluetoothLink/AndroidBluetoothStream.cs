/*
 * Keeps an RFCOMM connection to one remote device on a background task and reports its progress to
 * the caller's handler. Connect starts the task, which loops: it closes any old socket, tries to
 * connect, then reads until the link drops. It keeps reconnecting until no connect or read has
 * succeeded for ConnectionTimeout seconds. Status changes, received bytes and the final failure
 * are posted as messages to a StreamHandler, which passes them to the IBluetoothHandler. Write and
 * Disconnect act from the caller's side and coordinate with the task through syncRoot and the
 * cancellation token.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.OS;
using Android.Util;
using Java.Util;
using DalleVik.Portable;
using DalleVik.Portable.BluetoothLink;
using BTDevice = DalleVik.Portable.Bluetooth.BTDevice;
using IBluetoothHandler = DalleVik.Portable.Bluetooth.IBluetoothHandler;
using IBluetoothStream = DalleVik.Portable.Bluetooth.IBluetoothStream;
using DalleVik.Droid.Bluetooth;
using Splat;

namespace DalleVik.Droid.BluetoothLink
{
    public class AndroidBluetoothStream : IBluetoothStream, IEnableLogger
    {
        /// <summary>
        /// Seconds without a successful connect or read, after which the task gives up and posts
        /// Failure.
        /// </summary>
        public const int ConnectionTimeout = 60; // Seconds

        private static readonly bool Debug = true;
        private static readonly UUID WellKnownUuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        /// <summary>
        /// Guards the state, the write stream and the token against the connection task, which runs
        /// at the same time.
        /// </summary>
        private readonly object syncRoot = new object();

        private BluetoothAdapter adapter;

        /// <summary>
        /// Set while a connection task is live. Connect sets it, the task's finally block clears
        /// it, and Connect will not start a second task while it is set.
        /// </summary>
        private CancellationTokenSource connectingToken;

        /// <summary>
        /// Reused for every read; _TryRead copies out only the bytes actually read.
        /// </summary>
        private byte[] readBuffer = new byte[4096];
        private Stream readStream;

        private BluetoothSocket socket;
        private ConnectionState state;
        private Handler streamHandler;
        private Stream writeStream;

        internal AndroidBluetoothStream(BTDevice device, IBluetoothHandler handler)
        {
            Device = device;
            // A Handler created without a looper argument binds to the looper of the thread that
            // constructs it. Handler callbacks therefore run on that thread, not on the connection
            // task.
            streamHandler = new StreamHandler(handler);
        }

        public BTDevice Device { get; private set; }

        public ConnectionState State
        {
            get
            {
                lock (syncRoot)
                    return state;
            }

            // Setting the same value is ignored, so listeners get one StatusChanged message per
            // real transition. Arg1 carries the new state and Arg2 the old one, the same order in
            // which StreamHandler unpacks them.
            private set
            {
                lock (syncRoot)
                {
                    if (state == value)
                        return;

                    if (Debug)
                        this.Log().Debug("THREAD " + Thread.CurrentThread.ManagedThreadId + ": STATE " + state + " -> " + value);

                    var oldState = state;
                    state = value;
                    streamHandler.ObtainMessage((int)BluetoothMessages.StatusChanged, (int)state, (int)oldState).SendToTarget();
                }
            }
        }

        /// <summary>
        /// Cancels under the lock, then closes the streams and socket outside it. Closing them ends
        /// a blocking connect or read, so the task sees the cancellation and exits through its
        /// finally block, which sets Disconnected. Returns true whether or not a connection
        /// existed.
        /// </summary>
        public bool Disconnect()
        {
            lock (syncRoot)
            {
                if (connectingToken != null)
                {
                    connectingToken.Cancel();
                }
            }

            _CloseAll();

            return true;
        }

        /// <summary>
        /// Returns false while no write stream exists, that is, before a connect succeeds or after
        /// the streams are closed. Otherwise it writes the whole array and returns true.
        /// </summary>
        public bool Write(byte[] data)
        {
            lock (syncRoot)
            {
                if (writeStream == null)
                    return false;

                writeStream.Write(data, 0, data.Length);
            }

            return true;
        }

        internal void Connect(BluetoothAdapter bluetoothAdapter)
        {
            lock (syncRoot)
            {
                // A second call while a task is live is ignored, so at most one connection loop
                // runs per stream.
                if (connectingToken != null)
                    return;

                adapter = bluetoothAdapter;

                connectingToken = new CancellationTokenSource();
                this.Log().Debug("thread1");
                // The token stops the task only if it is cancelled before the task starts. After
                // that, the loop checks IsCancellationRequested itself.
                Task.Run(() => _RunConnection(), connectingToken.Token);
                this.Log().Debug("thread2");
            }
        }

        /// <summary>
        /// Each close is tried on its own and its exception ignored, so one failing stream does not
        /// stop the rest from closing. Nulling the fields makes Write return false afterwards.
        /// </summary>
        private void _CloseAll()
        {
            if (readStream != null)
            {
                try
                {
                    readStream.Close();
                }
                catch (Exception ex)
                {
                }
                readStream = null;
            }

            if (writeStream != null)
            {
                try
                {
                    writeStream.Close();
                }
                catch (Exception ex)
                {
                }
                writeStream = null;
            }

            if (socket != null)
            {
                try
                {
                    socket.Close();
                }
                catch (Exception ex)
                {
                }
                socket = null;
            }
        }

        /// <summary>
        /// Returns true when stopped by cancellation and false on timeout. The finally block closes
        /// everything, reports Disconnected and clears the token, so Connect can start a new task.
        /// </summary>
        private bool _RunConnection()
        {
            this.Log().Debug("T#" + Thread.CurrentThread.ManagedThreadId + " START");
            var device = adapter.GetRemoteDevice(Device.Id);

            try
            {
                // The timeout window starts here and is reset after every successful read.
                // Example: if every connect attempt fails, attempts repeat until the check sees
                // more than 60 seconds elapsed, and then Failure is posted. If the last read came
                // at 100 s, reconnects continue until 160 s.
                var start = DateTime.Now;
                while (true)
                {
                    this.Log().Debug("T#" + Thread.CurrentThread.ManagedThreadId + ": Timeout: " + (DateTime.Now - start).TotalSeconds);
                    if ((DateTime.Now - start).TotalSeconds > ConnectionTimeout)
                    {
                        streamHandler.ObtainMessage((int)BluetoothMessages.Failure).SendToTarget();

                        return false;
                    }

                    // Each attempt reports Connecting and first closes whatever is left from the
                    // previous attempt or the dropped link.
                    State = ConnectionState.Connecting;
                    _CloseAll();

                    if (connectingToken.IsCancellationRequested)
                    {
                        this.Log().Debug("Cancel requested: _Run.1");
                        return true;
                    }

                    // A failed attempt goes straight back to the timeout check, with no pause.
                    if (!_TryConnect(device))
                    {
                        continue;
                    }

                    if (connectingToken.IsCancellationRequested)
                    {
                        this.Log().Debug("Cancel requested: _Run.2");
                        return true;
                    }

                    State = ConnectionState.Connected;
                    try
                    {
                        // Sets a 2000 ms read timeout where the stream allows one. If setting it
                        // throws, the error is logged and reading goes on without it.
                        if (readStream.CanTimeout)
                        {
                            readStream.ReadTimeout = 2000;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log().Debug("ReadTimeout Failure: " + ex);
                    }
                    while (true)
                    {
                        byte[] data = null;
                        var res = _TryRead(out data);
                        // A failed read means the link has ended. Unless cancellation was
                        // requested, break leaves the read loop and the outer loop reconnects.
                        if (!res)
                        {
                            if (connectingToken.IsCancellationRequested)
                            {
                                return true;
                            }

                            break;
                        }

                        streamHandler.ObtainMessage((int)BluetoothMessages.Read, data).SendToTarget();

                        // Data arrived, so the timeout window restarts from now.
                        start = DateTime.Now;

                        if (connectingToken.IsCancellationRequested)
                        {
                            this.Log().Debug("Cancel requested: _Run.4");
                            return true;
                        }
                    }
                }
            }
            finally
            {
                _CloseAll();
                State = ConnectionState.Disconnected;
                connectingToken = null;
                this.Log().Debug("T#" + Thread.CurrentThread.ManagedThreadId + " END");
            }
        }

        private bool _TryConnect(BluetoothDevice device)
        {
            this.Log().Debug("_TryConnect.1");
            try
            {
                // The socket is stored in the field before connecting, so Disconnect's _CloseAll
                // can close it and end a blocking Connect.
                socket = device.CreateRfcommSocketToServiceRecord(WellKnownUuid);
            }
            catch (Java.IO.IOException e)
            {
                this.Log().Debug("create() failed" + e);
                return false;
            }

            this.Log().Debug("_TryConnect.2");
            if (connectingToken.IsCancellationRequested)
            {
                this.Log().Debug("Cancel requested: _TryConnect");
                return false;
            }

            // Discovery is stopped first because a running scan slows down connection attempts.
            adapter.CancelDiscovery();

            this.Log().Debug("_TryConnect.3");
            try
            {
                socket.Connect();
            }
            catch (Java.IO.IOException ex)
            {
                return false;
            }


            this.Log().Debug("_TryConnect.4");
            // Locals hold the streams until both are obtained, so the fields are either set
            // together or not set at all.
            Stream readStream = null, writeStream = null;
            try
            {
                readStream = socket.InputStream;
                writeStream = socket.OutputStream;
            }
            catch (Java.IO.IOException e)
            {
                this.Log().Debug("temp sockets not created " + e);
                return false;
            }

            if (readStream == null || writeStream == null)
                return false;

            this.Log().Debug("_TryConnect.5");
            this.readStream = readStream;
            this.writeStream = writeStream;

            return true;
        }

        private bool _TryRead(out byte[] data)
        {
            data = null;
            try
            {
                var count = readStream.Read(readBuffer, 0, readBuffer.Length);
                // A count of zero or less means end of stream and ends the connection.
                if (count <= 0)
                    return false;

                // The buffer is reused by the next read, so the posted data must be a copy.
                // Example: a read that returns 10 gives a new 10-byte array holding
                // readBuffer[0..9].
                data = new byte[count];
                for (var i = 0; i < count; i++)
                    data[i] = readBuffer[i];

                return true;
            }
            catch (Java.IO.IOException e)
            {
                this.Log().Debug("ConnectedThread error: " + e.Message);
                return false;
            }
        }
    }
}
