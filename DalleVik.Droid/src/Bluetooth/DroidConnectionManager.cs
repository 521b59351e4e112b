/*
 * Keeps one RFCOMM link open to a bonded Bluetooth device whose name starts with "Rensaren ", and
 * reports each connect or disconnect to the app. SeekForDeviceAndConnect checks permissions and
 * walks the bonded devices. It hands each candidate to ConnectRfCommSocket, which tries a secure
 * socket and then an insecure one. The instance also registers itself for system ACL broadcasts,
 * so OnReceive can start a new search when a link comes up, or close the socket when the current
 * device drops. Every state change goes through SendConnectionChangedMessage, which publishes on
 * the static event hub and raises IsConnectedChanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Java.Util;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services.Permissions;
using Splat;

namespace DalleVik.Droid.Bluetooth
{
    /// <summary>
    /// The manifest entry is disabled, so the receiver only gets broadcasts through the runtime
    /// registration in the constructor.
    /// </summary>
    [BroadcastReceiver(Enabled = false, Exported = true)]
    public class DroidConnectionManager : BroadcastReceiver,
        IConnectionManager, ITextProtocolConnectionManager, IProxyConnectionManager, ICommonLogger, IEnableLogger
    {
        private readonly IPermissionService permissionService;
        private readonly IThreadInvocationHelper threadHelper;

        public event EventHandler<bool> IsConnectedChanged;

        private UUID iviProfileId;
        /// <summary>
        /// Holds the single live socket; GetInputStream, GetOutputStream and IsConnected all read
        /// it, and CloseRfCommSocket sets it back to null.
        /// </summary>
        private BluetoothSocket RfCommSocket { get; set; }

        /// <summary>
        /// The running or last connect attempt; IsConnectionInFlight reads its status so broadcasts
        /// do not start or cancel a second attempt while it runs.
        /// </summary>
        private Task rfcommSocketConnectTask;

        /// <summary>
        /// Set only after a successful ConnectAsync and not cleared on close, so it keeps naming
        /// the last device that connected.
        /// </summary>
        private BluetoothDeviceInfo currentBluetoothDevice;

        private BluetoothConnectionName name;

        /// <summary>
        /// Static and assigned only by InitializeEventHub, which must run before any connection
        /// change is published.
        /// </summary>
        private static IEventHub eventHub;

        public DroidConnectionManager()
        {
            this.permissionService = AppIoC.Resolve<IPermissionService>();
            this.threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();

            var filter = new IntentFilter();
            filter.AddAction(BluetoothDevice.ActionAclConnected);
            filter.AddAction(BluetoothDevice.ActionAclDisconnected);
            filter.AddAction(BluetoothDevice.ActionBondStateChanged);

            // Registers this instance for the three actions; OnReceive only acts on the two ACL
            // actions, and bond-state intents only reach the debug print.
            Android.App.Application.Context.RegisterReceiver(this, filter);
        }



        public static void InitializeEventHub(IEventHub eh)
        {
            eventHub = eh;
        }

        public void SetName(BluetoothConnectionName name)
        {
            this.name = name;
        }

        public void SetServiceID(string serviceID)
        {
            // Must be called before connecting, because both socket factories use this UUID; a
            // string that is not a UUID makes FromString throw.
            iviProfileId = UUID.FromString(serviceID); 
        }

        public bool IsConnected()
        {
            // A null socket counts as disconnected, for example after CloseRfCommSocket has run.
            return RfCommSocket != null && RfCommSocket.IsConnected;
        }

        public Stream GetInputStream()
        {
            // Reads the socket directly, so callers should check IsConnected first; a null socket
            // throws here.
            return RfCommSocket.InputStream;
        }

        public Stream GetOutputStream()
        {
            return RfCommSocket.OutputStream;
        }


        public bool IsDataAvailableOnInputStream()
        {
            // Returns true without looking at the socket or its stream.
            return true;
        }



        public async Task SeekForDeviceAndConnect()
        {
            // Devices with no Bluetooth adapter return at once, without logging or raising an
            // event.
            var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null)
                return;

            try
            {
                var hasNecessaryPermissions = true;
                // Android 12+ needs to have these specific features as its part of the security
                if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                {
                    // On API 31 and later the permission request runs on the main thread, and the
                    // awaited result decides whether the search goes on.
                    hasNecessaryPermissions =
                        (await threadHelper.InvokeOnMainThreadAsync(async () => await permissionService.RequestBluetoothPermissions()))
                            .IsGranted();
                }
                if (!hasNecessaryPermissions)
                    return;

                // Only devices that are already bonded are tried; this method does no discovery
                // scan.
                var bondedDevices = bluetoothAdapter.BondedDevices;
                if (bondedDevices == null || (bondedDevices != null && bondedDevices.Count <= 0))
                {
                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.SeekForDeviceAndConnect, found 0 bonded device(s) on phone. Exiting method.");
                    return;
                }

                PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.SeekForDeviceAndConnect, found {bondedDevices?.Count} bonded device(s) on phone");

                // The filter uses an ordinal, case-sensitive match; unnamed devices are skipped.
                // The query is lazy, so Count() and the loop each enumerate it.
                var rensarenDevices = bondedDevices.Where(d => d.Name != null && 
                                             d.Name.StartsWith("Rensaren ", StringComparison.Ordinal));

                if (rensarenDevices.Count() == 0)
                {
                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.SeekForDeviceAndConnect, no Rensaren displays found in bonded devices. Exiting method.");
                    return;
                }


                foreach (var device in rensarenDevices)
                {
                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.SeekForDeviceAndConnect, trying device: {device.Name}, Address: {device.Address}, IsConnectionInFlight: {IsConnectionInFlight}");
                    // A device is skipped while an earlier attempt is still running, for example
                    // one started from another broadcast.
                    if (!IsConnectionInFlight)
                    {
                        try
                        {
                            // The task is stored before it is awaited, so IsConnectionInFlight can
                            // see the running attempt while this method is suspended.
                            rfcommSocketConnectTask = ConnectRfCommSocket(device);
                            await rfcommSocketConnectTask;

                            PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.SeekForDeviceAndConnect, connected to device {device.Name}");
                            // Published only after the awaited connect succeeds, so listeners
                            // never see Connect for a socket that failed.
                            SendConnectionChangedMessage(true);

                            //we're connected, we're good to go
                            return;
                        }
                        catch (Exception ex)
                        { //swallow this specific exception as this is called many times  - i.e. device not paired that we try gets exception every method call

                            // A failed device leaves its task Faulted, so IsConnectionInFlight is
                            // false again and the next candidate is tried.
                            PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.SeekForDeviceAndConnect, Exception connecting to device {device.Name} - moving on.  {ex.Message}");

                        }

                    }
                }
                
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-device loop, such as the permission request,
                // and logs them instead of passing them to the fire-and-forget caller.
                this.Log().Error(ex, $"Failed to connect to paired device. {ex.Message}");
            }
        }


        public void Disconnect()
        {
            // Listeners get Disconnect even if the socket was already null.
            CloseRfCommSocket();
            SendConnectionChangedMessage(false);
        }

        /// <summary>
        /// Listens for connects and disconnects
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            // Actions other than the two ACL actions fall through both branches and only reach the
            // debug print.
            string action = intent.Action;
            var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

            PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.OnReceive sees: {device.Name} Address: {device.Address}");

            if (action == BluetoothDevice.ActionAclConnected)
            {
                // An ACL connect from any device starts a search over all bonded Rensaren devices,
                // not only the device named in the intent.
                if (!IsConnectionInFlight && ! IsConnected())
                {
                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.OnReceive, Action is Connected, so call SeekForDeviceAndConnect()");

                    // we're not connected and not trying to connect - so let's try now
                    threadHelper.InvokeOnBackgroundThread(async () =>
                    {
                        await SeekForDeviceAndConnect();

                    }).Forget();
                }
                else
                {
                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.OnReceive, Ignoring ActionAclConnected since connection attempt is complete or in flight.");
                }

            }
            else if (action == BluetoothDevice.ActionAclDisconnected)
            {

                // Drops from other devices are ignored. So are drops that arrive while an attempt
                // is running, so a mid-connect ACL drop does not tear down the new socket.
                if (!IsConnectionInFlight && device.Address == currentBluetoothDevice?.Address)
                {
                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.OnReceive, Disconnect from {device.Address}");

                    CloseRfCommSocket();
                    SendConnectionChangedMessage(false);
                }
                else
                {
                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.OnReceive, Ignoring disconnect - connect was in-flight or not a device we're talking to.");
                                        
                }
            }
        }

        /// <summary>
        /// The same flag drives both the event-hub message (Connect or Disconnect, tagged with the
        /// name from SetName) and the IsConnectedChanged event.
        /// </summary>
        private void SendConnectionChangedMessage(bool isConnected)
        {
            var btMsg = new IVIBluetoothMessage();
            btMsg.EventType = isConnected ? BluetoothEventType.Connect : BluetoothEventType.Disconnect;
            btMsg.Name = name;
            eventHub.Publish(btMsg);

            this.IsConnectedChanged?.Invoke(this, isConnected);
        }

        private bool IsConnectionInFlight
        {
            get
            {
                // Only a task that exists and has not yet finished counts as running. A null task
                // is not, and neither is one that was cancelled, faulted or ran to completion.
                return (rfcommSocketConnectTask != null &&
                        rfcommSocketConnectTask.Status != TaskStatus.Canceled && 
                        rfcommSocketConnectTask.Status != TaskStatus.Faulted && 
                        !(rfcommSocketConnectTask.Status == TaskStatus.RanToCompletion));
            }
        }

        private async Task ConnectRfCommSocket(BluetoothDevice device)
        {
            /// So we need to make sure we get a secure connection, first attempt and if that fails we go for insecure.
            /// 
            bool retryInsecureSocket = true;
            // Once set, the next pass builds an insecure socket and clears retryInsecureSocket, so
            // at most two passes are made.
            bool hasSecureSocketFailed = false;

            while (retryInsecureSocket)
            {
                try
                {
                    //clean up first
                    if (RfCommSocket != null && RfCommSocket.IsConnected)
                    {
                        // Only a connected socket is closed; the field is overwritten right after.
                        RfCommSocket.Close();
                    }



                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.ConnectRfCommSocket, GETSOCKET for {device.Name} {device.Address} (hasSecureSocketFailed='{hasSecureSocketFailed}')");

                    // we can retry so check our secure flag, see if secure has failed and thus switch based on that

                    if (!hasSecureSocketFailed)
                    {
                        RfCommSocket = device.CreateRfcommSocketToServiceRecord(iviProfileId);
                    }
                    else
                    {
                        retryInsecureSocket = false;    // we can't then move (as we're trying inscure) to this again, trap infinite loops
                        RfCommSocket = device.CreateInsecureRfcommSocketToServiceRecord(iviProfileId);
                    }

                    

                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.ConnectRfCommSocket, ConnectAsync");

                    //exception thrown here because already connected, or the device wasn't paired - neither of these two scenarios are 'errors'
                    await RfCommSocket.ConnectAsync();                    

                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.ConnectRfCommSocket, DONE");
                    currentBluetoothDevice = new BluetoothDeviceInfo
                    {
                        Name = device.Name,
                        Address = device.Address
                    };
                    // Ends the loop after success; on the insecure pass the flag is already false.
                    retryInsecureSocket = false;
                }
                catch (Java.IO.IOException ex)
                {
                    // now we attempted the insecure socket (i.e. hasSecureSocketFailed = true) and we tried insecure again (retryInsecureSocket still true)
                    // means we tried the insecure socket again - exit out

                    hasSecureSocketFailed = true;
                    // The flag was set on the line above, so the label depends only on
                    // retryInsecureSocket. It is still true after a secure failure ("SECURE") and
                    // false after an insecure one ("INSECURE").
                    string sockType = hasSecureSocketFailed && retryInsecureSocket ? "SECURE" : "INSECURE";

                    this.Log().Error(ex, $"Failed to connect RF communication socket due to IOException - attempt was made on a '{sockType}' connection.");

                    if (!retryInsecureSocket)
                    {
                        // Reached only after the insecure attempt; an IOException from the secure
                        // attempt loops back for the insecure one instead.
                        throw;
                    }

                }
                catch (Exception ex)
                {
                    // Any exception other than IOException ends the loop at once, without trying
                    // an insecure socket.
                    PrintDebugOutput($"{DateTime.Now} DroidConnectionManager.ConnectRfCommSocket, Exception: {ex.Message}");

                  
                    this.Log().Error(ex, $"Failed to connect RF communication socket.");

                    try
                    {
                        // Any exception from closing, including a null socket, is ignored so that
                        // the original exception is the one rethrown.
                        RfCommSocket.Close();
                        RfCommSocket = null;
                    }
                    catch (Exception)
                    {
                        //ignored
                    }

                    //NOTE - if we get here we're expecting the exception to be caught further up as it genuinly means not able to connect, 
                    // should only hit this for non-bonded devices, the caller swallows it and moves on to the next device
                    throw;
                }
                finally
                {
                    // Runs after every attempt, whether it succeeded or failed, because discovery
                    // going on at the same time can slow an RFCOMM connect.
                    BluetoothAdapter.DefaultAdapter.CancelDiscovery();
                }
            }
        }

        private void CloseRfCommSocket()
        {
            // Closes only a connected socket, but always clears the reference, so IsConnected
            // reports false afterwards.
            if (RfCommSocket != null && RfCommSocket.IsConnected)
            {
                RfCommSocket.Close();
            }
            RfCommSocket = null;
        }

        /// <summary>
        /// The body is empty, so every debug message is discarded; callers still build the
        /// interpolated strings.
        /// </summary>
        private void PrintDebugOutput(string message)
        {
        }

    }
}
