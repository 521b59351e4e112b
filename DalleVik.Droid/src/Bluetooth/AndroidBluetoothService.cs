/*
 * Android implementation of the Bluetooth service that reports adapter state, lists paired
 * devices, switches the adapter on or off and opens device connections. The constructor resolves
 * the event hub, permission service and thread helper from AppIoC and keeps the activity used to
 * register broadcast receivers. GetDevices checks Bluetooth permissions on Android 12 and later
 * before reading bonded devices. GetConnectionStream hands each connection to an
 * AndroidBluetoothStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.Permissions;
using Splat;
using Activity = Android.App.Activity;

namespace DalleVik.Droid.Bluetooth
{
    public class AndroidBluetoothService : BluetoothService, IEnableLogger
    {
        private readonly IPermissionService permissionService;
        private IThreadInvocationHelper threadHelper;

        private Android.App.Activity mainContext;

        Receiver receiver;

        private IEventHub eventHub;

        public AndroidBluetoothService(Android.App.Activity context)
        {
            this.mainContext = context;
            eventHub = AppIoC.Resolve<IEventHub>();

            this.permissionService = AppIoC.Resolve<IPermissionService>();
            threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
        }


        /// <summary>
        /// Task.Delay(0) completes at once. A null DefaultAdapter, as on a device without
        /// Bluetooth, makes the comparison with true yield false.
        /// </summary>
        public async override Task<bool> GetIsEnabled()
        {
            await Task.Delay(0);
            return BluetoothAdapter.DefaultAdapter?.IsEnabled == true;
        }


        public override async Task<BTDevice[]> GetDevices()
        {
            //Register intent receivers for discoveries and changes to the discovery process in bluetooth

            if (receiver != null)
                mainContext.UnregisterReceiver(receiver);
            // The previous receiver is unregistered first, so repeated calls keep one registration
            // on the activity. The same receiver is then registered under two filters: device
            // found and discovery finished.
            receiver = new Receiver();
            var filter = new IntentFilter(BluetoothDevice.ActionFound);
            mainContext.RegisterReceiver(receiver, filter);
            filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
            mainContext.RegisterReceiver(receiver, filter);

            var adapter = BluetoothAdapter.DefaultAdapter;
            List<BTDevice> devices = new List<BTDevice>();

            var hasNecessaryPermissions = true;
            // Android 12+ needs to have these specific features as its part of the security
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // The permission request is run on the main thread and awaited. If it is not
                // granted, an empty array is returned rather than an exception.
                hasNecessaryPermissions = 
                    (await threadHelper.InvokeOnMainThreadAsync(async () => await permissionService.RequestBluetoothPermissions()))
                        .IsGranted();
            }
            if (!hasNecessaryPermissions)
                return devices.ToArray();
            

            // The result is built only from bonded (paired) devices. Each one becomes a BTDevice
            // holding its name and address, and is logged and published as a debug message.
            List<BluetoothDevice> deviceSet = new List<BluetoothDevice>();
            foreach (var item in adapter.BondedDevices)
            {
                deviceSet.Add(item);
            }
            if (deviceSet.Count > 0)
            {
                foreach (var device in deviceSet)
                {
                    var devData = new BTDevice(device.Name, device.Address);
                    devices.Add(devData);

                    string msg = $"AndroidBluetoothService:GetDevices:DeviceList:DeviceAdded: Name {device.Name} ID {device.Address}";
                    this.Log().Debug(msg);
                    eventHub.Publish(new FuriousDebugMessage(msg));
                }
            }

            return devices.ToArray();
        }

        
        

        public override bool EnableBluetooth()
        {
            // Returns the adapter's own answer to the enable request.
            return BluetoothAdapter.DefaultAdapter.Enable();
        }

        public override bool DisableBluetooth()
        {
            return BluetoothAdapter.DefaultAdapter.Disable();
        }

        protected override IBluetoothStream GetConnectionStream(BTDevice device, IBluetoothHandler handler)
        {
            // Connect only starts a background connection thread and returns at once. The stream
            // is therefore handed back while still connecting, and progress arrives through the
            // handler's status callbacks.
            var bluetoothStream =
                new AndroidBluetoothStream(device, handler, AppIoC.Resolve<IEventHub>(), AppIoC.Resolve<IThreadInvocationHelper>());

            var adapter = BluetoothAdapter.DefaultAdapter;

            bluetoothStream.Connect(adapter);

            return bluetoothStream;
        }

        private class Receiver : BroadcastReceiver
        {
            public List<BluetoothDevice> Devices { get; private set; }

            public Receiver()
            {
                this.Devices = new List<BluetoothDevice>();
            }
            public override void OnReceive(Context context, Intent intent)
            {
                var action = intent.Action;
                // The list is cleared on every broadcast, so it holds at most the device from the
                // latest ActionFound intent.
                this.Devices.Clear();


                if (action == BluetoothDevice.ActionFound)
                {
                    var remoteDevice = (BluetoothDevice)intent.
                        GetParcelableExtra(BluetoothDevice.ExtraDevice);

                    this.Devices.Add(remoteDevice);
                }
            }
        }
    }
}
