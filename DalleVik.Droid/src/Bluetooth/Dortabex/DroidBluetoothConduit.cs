/*
 * Connects the app to a Bluetooth display over an RFCOMM socket and moves bytes between callers
 * and that socket. Init registers a nested receiver whose intents reach OnReceived, which
 * publishes adapter on/off changes to the static event hub, starts a connection attempt for a
 * newly connected device when none is selected, and raises BluetoothDeviceRemoved when the
 * selected device disconnects. A connection attempt waits for the app to come to the foreground,
 * takes a mutex, and calls the StartSessionAsync delegate. StartNativeSessionAsync opens the
 * socket and starts two background loops. Write and Read pass a stream and a byte count to those
 * loops through shared fields, wake them with writeEvent or readEvent, then wait on resetHandle,
 * which the loops set after each chunk.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Java.Util;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.AppState;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Ivi.Dortabex;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.Permissions;

namespace DalleVik.Droid.Bluetooth.Dortabex
{
    /// <summary>
    /// Intents for this class arrive through the nested DataReceiver, which Init registers; the
    /// class itself does not derive from BroadcastReceiver.
    /// </summary>
    [BroadcastReceiver(Enabled = false, Exported = true)]
    public class DroidBluetoothConduit : IBluetoothNativeConduit
    {
        /// <summary>
        /// Both buffers are this size, and it caps each chunk. For example, a 5000-byte write goes
        /// out as 2048, 2048 and 904 bytes.
        /// </summary>
        private static readonly int maxDataSize = 2048;
        /// <summary>
        /// The field is static, so every instance publishes to the same hub. OnReceived calls it
        /// without a null check, so InitializeEventHub must run before the first adapter state
        /// change arrives.
        /// </summary>
        private static IEventHub eventHub;
        private readonly IThreadInvocationHelper threadHelper;
        /// <summary>
        /// This is the progress signal. The loops set it after each chunk, and Write, Read and
        /// EndNativeSession also set it. Because every set ends one wait in Write or Read, their
        /// timeout bounds the gap between chunks rather than the whole transfer.
        /// </summary>
        private readonly AutoResetEvent resetHandle = new AutoResetEvent(false);
        /// <summary>
        /// Wakes TransmitData after Write has stored a stream and a count. Because this is an
        /// AutoResetEvent, each set releases one wait.
        /// </summary>
        private readonly AutoResetEvent writeEvent = new AutoResetEvent(false);
        /// <summary>
        /// Wakes ReceiveData after Read has stored a target stream and a count.
        /// </summary>
        private readonly AutoResetEvent readEvent = new AutoResetEvent(false);
        private readonly DataReceiver receiver;
        /// <summary>
        /// Holds the last known adapter state. Init seeds it, and OnReceived compares against it so
        /// that only real changes are published.
        /// </summary>
        private bool isBluetoothOn;
        private readonly IBluetoothDeviceSelector deviceSelector;
        private readonly IAppInForegroundGate foregroundGate;
        private readonly IPermissionService permissionService;

        /// <summary>
        /// Lets only one AttemptDeviceConnection run StartSessionAsync at a time.
        /// </summary>
        private readonly SafeMutex newDeviceConnectionSemaphore = new SafeMutex();
        /// <summary>
        /// This is how long a connection attempt waits for the app to be in the foreground before
        /// it gives up.
        /// </summary>
        private static readonly TimeSpan WaitTimeFromStartingPairToAppResume = TimeSpan.FromSeconds(90);

        /// <summary>
        /// Non-null while a session is open. StartNativeSessionAsync only creates a socket when
        /// this is null, and both loops stop once it is null or disconnected.
        /// </summary>
        private BluetoothSocket socket;

        private readonly byte[] outputData = new byte[maxDataSize];
        private readonly byte[] inputData = new byte[maxDataSize];
        /// <summary>
        /// Holds the bytes still to send. Write sets it, TransmitData decrements it per chunk, and
        /// Write polls it to tell when the transfer is complete.
        /// </summary>
        private int outputBytesToSend;
        private MemoryStream outputDataStream = new MemoryStream();
        private MemoryStream inputDataStream;
        /// <summary>
        /// Holds the bytes still wanted. Read sets it, ReceiveData decrements it by each successful
        /// socket read, and Read polls it for completion.
        /// </summary>
        private int inputBytesRequested;
        private Task transmitThread;
        private Task receiveThread;

        public static void InitializeEventHub(IEventHub eh)
        {
            eventHub = eh;
        }

        /// <summary>
        /// Raised only after the socket has connected and both data loops have been started.
        /// </summary>
        public event EventHandler<BluetoothDeviceInfo> NativeSessionReady;

        /// <summary>
        /// The empty default handler lets OnReceived raise this event without a null check.
        /// </summary>
        public event EventHandler<BluetoothDeviceInfo> BluetoothDeviceRemoved = (a, b) => { };

        public DroidBluetoothConduit(IBluetoothDeviceSelector deviceSelector, IAppInForegroundGate foregroundGate,
            IPermissionService permissionService, IThreadInvocationHelper threadHelper)
        {
            this.deviceSelector = deviceSelector;
            this.foregroundGate = foregroundGate;
            this.permissionService = permissionService;
            this.threadHelper = threadHelper;

            receiver = new DataReceiver();
            // Forwards every intent the registered receiver gets into OnReceived.
            receiver.OnReceived += (sender, args) => { OnReceived(args); };
        }

        /// <summary>
        /// AttemptDeviceConnection calls this delegate without a null check, so it must be assigned
        /// before any connection attempt runs.
        /// </summary>
        public Func<BluetoothDeviceInfo, Task> StartSessionAsync { get; set; }

        public void OnReceived(Intent intent)
        {
            PrintDebugOutput(null, "DroidBluetoothConduit.OnReceived()");
            var action = intent.Action;

            if (action == BluetoothAdapter.ActionStateChanged)
            {
                var btMessage = new DortabexBluetoothMessage();

                // A missing extra yields 0, which matches neither State.Off nor State.On, so
                // nothing is published.
                var state = intent.GetIntExtra(BluetoothAdapter.ExtraState, 0);
                if (state == (int)State.Off)
                {
                    // Publishes only on a transition. Two Off broadcasts in a row produce one
                    // message, because the second finds isBluetoothOn already false.
                    if (isBluetoothOn)
                    {
                        btMessage.IsBluetoothOn = isBluetoothOn = false;
                        eventHub.Publish(btMessage);
                    }
                }
                else if (state == (int)State.On)
                {
                    if (!isBluetoothOn)
                    {
                        btMessage.IsBluetoothOn = isBluetoothOn = true;
                        eventHub.Publish(btMessage);
                    }
                }
            }



            // Adapter state intents carry no device extra, so this can be null. It is only
            // dereferenced inside the ACL branches, whose intents include the device.
            var bonded_device = (BluetoothDevice) intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
            var target_device = deviceSelector.SelectedDevice;

            if (action == BluetoothDevice.ActionAclConnected)
            {
                //we're waiting for a device to connect (that's us)
                //and we're not already connected to a device
                if (target_device == null)
                {
                    PrintDebugOutput($"Action ActionAclConnected {bonded_device.Name} : {bonded_device.Address}", "OnReceived");
                    var newBluetoothDevice = new BluetoothDeviceInfo {Name = bonded_device.Name, Address = bonded_device.Address};
                    // The attempt runs on a background thread because it can wait up to 90 seconds
                    // for the foreground plus 5 seconds for the mutex. Blocking the receiver
                    // callback for that long is not possible.
                    threadHelper.InvokeOnBackgroundThread(async () =>
                    {
                        await AttemptDeviceConnection(newBluetoothDevice);
                    });
                }
            }

            //that's us disconnecting from a device...
            if (action == BluetoothDevice.ActionAclDisconnected)
            {
                if (target_device != null)
                {
                    PrintDebugOutput($"Action ActionAclDisconnected {bonded_device.Name} : {bonded_device.Address}", "OnReceived");
                    // Disconnects are matched by address, so a disconnect from any other device is
                    // ignored.
                    if (bonded_device.Address == target_device.Address)
                    {
                        BluetoothDeviceRemoved(this, target_device);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the phone has no default adapter or the adapter is disabled.
        /// </summary>
        public bool IsBluetoothOn()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null)
            {
                return false;
            }

            if (!adapter.IsEnabled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every failure path returns quietly: Bluetooth off, no bonded devices, no matching
        /// address, a socket already open, or a failed connect. Success is only signalled by
        /// NativeSessionReady.
        /// </summary>
        public async Task StartNativeSessionAsync(BluetoothDeviceInfo device)
        {
            if (!IsBluetoothOn())
            {
                return;
            }
            var adapter = BluetoothAdapter.DefaultAdapter;

            
            try
            {
                // With no bonded devices the method returns early, but the finally block still
                // calls CancelDiscovery.
                if (adapter.BondedDevices.Count > 0)
                {
                    foreach (BluetoothDevice nearby_device in adapter.BondedDevices)
                    {
                        // The socket == null test also stops a second bonded entry with the same
                        // address from opening another socket once one is connected.
                        if (nearby_device.Address == device.Address && socket == null)
                        {
                            var socketConnectSuccess = false;

                            //there's a bit of complexity here that afaict is to do with Android looking
                            //at the Method using Reflection, and so getting it better warranted...
                            //(don't mess without testing thoroughly on older Android)
                            socket = (BluetoothSocket)nearby_device.Class.GetMethod("createRfcommSocket",
                                new Java.Lang.Class[]
                                {
                                    Java.Lang.Integer.Type
                                }).Invoke(nearby_device, 1);

                            try
                            {
                                // Races the connect against a 3-second delay. Only a connect that
                                // ran to completion counts as success. A faulted or cancelled
                                // connect, or the delay finishing first, takes the else branch,
                                // which closes and clears the socket.
                                var timeoutTask = Task.Delay(3000);
                                Task socketTask = socket.ConnectAsync();

                                await Task.WhenAny(timeoutTask, socketTask);

                                if (socketTask.Status == TaskStatus.RanToCompletion)
                                {
                                    PrintDebugOutput("socket Task Finished");
                                    socketConnectSuccess = true;
                                }
                                else if (timeoutTask.IsCompleted || socketTask.IsCompleted)
                                {
                                    PrintDebugOutput("socket timed out");
                                    socketConnectSuccess = false;
                                    socket.Close();
                                    socket = null;

                                }
                            }
                            catch (Java.IO.IOException jioex)
                            {
                                // A connect failure closes and clears the socket so a later call
                                // can try again, then returns without raising NativeSessionReady.
                                PrintDebugOutput("Socket.ConnectAsync Java.IO.Exception: " + jioex.Message);
                                socket.Close();
                                socket = null;
                                return;
                            }
                            catch (SystemException exception)
                            {
                                PrintDebugOutput("Socket.ConnectAsync SystemException: " + exception.Message);
                                socket.Close();
                                socket = null;
                                return;
                            }

                            if (socketConnectSuccess)
                            {
                                PrintDebugOutput("Socket.ConnectAsync Success");
                                // The two loops are not awaited. Each runs until the socket is
                                // cleared or disconnects.
                                threadHelper.InvokeOnBackgroundThread(() => TransmitData()).Forget();
                                threadHelper.InvokeOnBackgroundThread(() => ReceiveData()).Forget();

                                if (NativeSessionReady != null)
                                {
                                    NativeSessionReady(this, device);
                                }
                            }
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception exception)
            {
                PrintDebugOutput("StartNativeSession Exception: " + exception.Message);
            }
            finally
            {
                // Runs on every exit path once the adapter has been read, including the early
                // return when no devices are bonded.
                adapter.CancelDiscovery();
            }
        }

        /// <summary>
        /// Closes the streams and the socket, then sets all three events. Setting them releases a
        /// loop blocked in WaitOne, so it can see the cleared socket and leave, and releases a
        /// Write or Read that is waiting.
        /// </summary>
        public void EndNativeSession()
        {
            if (outputDataStream != null)
            {
                outputDataStream.Dispose();
                outputDataStream.Close();
                outputDataStream = null;
            }

            if (inputDataStream != null)
            {
                inputDataStream.Dispose();
                inputDataStream.Close();
                inputDataStream = null;
            }

            if (socket != null)
            {
                socket.Close();
                socket = null;
            }

            if (transmitThread != null)
            {
                transmitThread.Dispose();
                transmitThread = null;
            }

            if (receiveThread != null)
            {
                receiveThread.Dispose();
                receiveThread = null;
            }

            writeEvent.Set();
            readEvent.Set();
            resetHandle.Set();
        }

        public void Init()
        {
            // The filter includes bond state changes, but OnReceived only acts on adapter state
            // and ACL connect and disconnect actions.
            var filter = new IntentFilter();
            filter.AddAction(BluetoothDevice.ActionAclConnected);
            filter.AddAction(BluetoothDevice.ActionAclDisconnected);
            filter.AddAction(BluetoothDevice.ActionBondStateChanged);
            filter.AddAction(BluetoothAdapter.ActionStateChanged);

            Android.App.Application.Context.RegisterReceiver(receiver, filter);
            // Seeds the stored state from the adapter, so the first state broadcast is compared
            // against the real value.
            isBluetoothOn = IsBluetoothOn();
        }

        /// <summary>
        /// At app start, tries to connect to each bonded device that the selector accepts, but only
        /// while a device is connected on the Headset profile.
        /// </summary>
        public async Task AttemptAppStartConnection()
        {
            var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null)
            {
                return;
            }

            var haveAccessPermission = true;
            // From Android 12 (API S), Bluetooth access needs a runtime permission, so it is
            // requested on the main thread where the permission prompt can be shown. Earlier
            // versions are treated as granted.
            if ((int) Build.VERSION.SdkInt >= (int)BuildVersionCodes.S)
            {
                var bluetoothPermissionsResult = await threadHelper.InvokeOnMainThreadAsync(async () =>
                {
                    return await permissionService
                        .RequestBluetoothPermissions();
                });
                haveAccessPermission = bluetoothPermissionsResult.IsGranted();

            }

            if (!haveAccessPermission) return;

            var profileConnectionState = bluetoothAdapter.GetProfileConnectionState(ProfileType.Headset);
            if (profileConnectionState == ProfileState.Connected)
            {
                var bondedDevices = bluetoothAdapter.BondedDevices;
                if (bondedDevices.Count > 0)
                {
                    PrintDebugOutput($"There are {bondedDevices.Count} paired devices");
                    // Attempts run one after another, and each one also passes through the
                    // foreground wait and the mutex.
                    foreach (var device in bondedDevices)
                    {
                        var info = new BluetoothDeviceInfo {Name = device.Name, Address = device.Address};
                        if (deviceSelector.ShouldSelect(info))
                        {
                            await AttemptDeviceConnection(info);
                        }
                    }
                }
            }
            else
            {
                PrintDebugOutput("Not connected to a Headset profile device. A 2017 Dortabex display is NOT there!");
            }
        }

        /// <summary>
        /// Waits up to 90 seconds for the foreground, then up to 5 seconds for the mutex, and gives
        /// up silently if either times out. The finally block releases the mutex only when it was
        /// actually taken.
        /// </summary>
        private async Task AttemptDeviceConnection(BluetoothDeviceInfo newBluetoothDevice)
        {
            PrintDebugOutput($"{Thread.CurrentThread.ManagedThreadId}: waiting for app to be restored.");
            if (!await foregroundGate.EnsureInForeground(WaitTimeFromStartingPairToAppResume))
            {
                return;
            }

            var isNewDeviceConnectionLocked = false;
            try
            {
                PrintDebugOutput($"{Thread.CurrentThread.ManagedThreadId}: Attempting connection...");
                isNewDeviceConnectionLocked = await newDeviceConnectionSemaphore.WaitAsync(5000);
                if (!isNewDeviceConnectionLocked)
                {
                    PrintDebugOutput($"{Thread.CurrentThread.ManagedThreadId}: Timed Out waiting for Semaphore");
                    return;
                }

                PrintDebugOutput($"{Thread.CurrentThread.ManagedThreadId}: App Start Connect Attempt to Name: {newBluetoothDevice.Name} Address: {newBluetoothDevice.Address}");
                await StartSessionAsync(newBluetoothDevice);
            }
            finally
            {
                PrintDebugOutput("Connection attempt finished.");
                if (isNewDeviceConnectionLocked)
                {
                    newDeviceConnectionSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Sends data while the socket is connected. The loop blocks on writeEvent, then copies up
        /// to 2048 bytes at a time from outputDataStream's current position to the socket. It sets
        /// resetHandle after each chunk so Write's wait restarts.
        /// </summary>
        private void TransmitData()
        {
            while (socket != null && socket.IsConnected)
            {
                try
                {
                    writeEvent.WaitOne();
                    while (outputBytesToSend > 0)
                    {
                        var bytesToSend = 0;
                        bytesToSend = Math.Min(outputBytesToSend, outputData.Length);

                        try
                        {
                            outputDataStream.Read(outputData, 0, bytesToSend);
                            socket.OutputStream.Write(outputData, 0, bytesToSend);
                            outputBytesToSend -= bytesToSend;
                            resetHandle.Set();
                        }
                        catch (Exception exception)
                        {
                            PrintDebugOutput("TransmitDataSocket Exception: " + exception.Message);
                            // Leaves outputBytesToSend above zero, so Write keeps waiting until
                            // its timeout expires and then returns false.
                            break;
                        }
                    }
                }
                catch (Exception exception)
                {
                    PrintDebugOutput("TransmitData Exception: " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Receive counterpart: reads up to maxDataSize bytes per pass into inputDataStream until
        /// inputBytesRequested reaches zero. A return of 0 or less (end of stream) or a read exception
        /// stops the current request.
        /// </summary>
        private void ReceiveData()
        {
            while (socket != null && socket.IsConnected)
            {
                try
                {
                    readEvent.WaitOne();
                    while (inputBytesRequested > 0)
                    {
                        // Each chunk is read under a lock on the caller's stream.
                        lock (inputDataStream)
                        {
                            if (inputDataStream == null)
                            {
                                System.Diagnostics.Debugger.Break();
                            }

                            // For example, a request for 3000 bytes asks for 2048 bytes first. If
                            // all of them arrive, the next pass asks for the remaining 952.
                            var bytesToRequest = Math.Min(maxDataSize, inputBytesRequested);
                            var bytesReceived = 0;
                            try
                            {
                                bytesReceived = socket.InputStream.Read(inputData, 0, bytesToRequest);
                            }
                            catch (Exception exception)
                            {
                                PrintDebugOutput($"{Thread.CurrentThread.ManagedThreadId}: ReceiveData ISRead Exception: {exception.Message}");
                                break;
                            }

                            if (bytesReceived <= 0)
                            {
                                // Leaves inputBytesRequested above zero, so Read waits out its
                                // timeout and returns false.
                                break;
                            }
                            if (bytesReceived > 0)
                            {
                                inputDataStream.Write(inputData, 0, bytesReceived);
                                inputBytesRequested -= bytesReceived;
                                // Each received chunk restarts Read's timeout.
                                resetHandle.Set();
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    PrintDebugOutput($"{Thread.CurrentThread.ManagedThreadId}: ReceiveData Exception: {exception.Message}");
                }
            }
        }

        /// <summary>
        /// Passes the stream and the count to TransmitData, then waits. Each chunk the loop sends
        /// restarts the timeout, so a slow but steady transfer is not cut off. It returns true only
        /// when no wait timed out.
        /// </summary>
        public bool Write(MemoryStream data, int bytesToWrite, int timeoutInMs)
        {
            try
            {
                resetHandle.Set();
                outputDataStream = data;
                outputBytesToSend = bytesToWrite;
                writeEvent.Set();
                // Because resetHandle was set at the start of this method, this first wait
                // normally returns at once; the loop below does the real waiting.
                var timedOut = !resetHandle.WaitOne(timeoutInMs);
                while (!timedOut && outputBytesToSend > 0)
                {
                    timedOut = !resetHandle.WaitOne(timeoutInMs);
                }
                // Zeroing the count stops TransmitData from sending the rest of the data after a
                // timeout. As a result, the return value depends only on timedOut.
                outputBytesToSend = 0;
                outputDataStream = null;
                return ((!timedOut) && (outputBytesToSend == 0));
            }
            catch (Exception exception)
            {
                PrintDebugOutput("Write exception: " + exception.Message);
            }

            return false;
        }

        /// <summary>
        /// Passes the caller's stream and the count to ReceiveData and waits the same way Write
        /// does. Bytes are written at the stream's current position, and true means the full count
        /// arrived with no wait timing out.
        /// </summary>
        public bool Read(MemoryStream inputBuffer, int bytesToRead, int timeoutInMs)
        {
            try
            {
                resetHandle.Set();
                inputBytesRequested = bytesToRead;
                inputDataStream = inputBuffer;
                readEvent.Set();
                var timedOut = !resetHandle.WaitOne(timeoutInMs);
                while (!timedOut && (inputBytesRequested > 0))
                {
                    timedOut = !resetHandle.WaitOne(timeoutInMs);
                }
                // Clears the shared target so later socket reads are not written into the caller's
                // stream.
                inputDataStream = null;
                return ((!timedOut) && (inputBytesRequested == 0));
            }
            catch (Exception exception)
            {
                PrintDebugOutput("Read exception: " + exception.Message);
            }
            return false;
        }

        private void PrintDebugOutput(string message, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) { }

        /// <summary>
        /// Forwards each broadcast to the OnReceived delegate, whose empty default handler allows
        /// raising it before anything subscribes.
        /// </summary>
        private class DataReceiver : BroadcastReceiver
        {
            public EventHandler<Intent> OnReceived = (a, b) => { };

            public override void OnReceive(Context context, Intent intent)
            {
                OnReceived(this, intent);
            }
        }
    }
}
