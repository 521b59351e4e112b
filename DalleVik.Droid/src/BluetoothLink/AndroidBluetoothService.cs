/*
 * Lists paired Bluetooth devices and opens connections to them through the default adapter. Each
 * GetDevices call replaces the broadcast receiver for discovery events, but the list it returns
 * comes from the adapter's bonded set. GetConnectionStream creates an AndroidBluetoothStream and
 * starts its background connect before returning it, so the caller gets the stream while it is
 * still connecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Content;
using Android.Runtime;
using Android.Util;
using DalleVik.Portable;
using DalleVik.Portable.BluetoothLink;
using BTDevice = DalleVik.Portable.Bluetooth.BTDevice;
using IBluetoothHandler = DalleVik.Portable.Bluetooth.IBluetoothHandler;
using IBluetoothStream = DalleVik.Portable.Bluetooth.IBluetoothStream;

namespace DalleVik.Droid.BluetoothLink
{
    public class AndroidBluetoothService : BluetoothService
    {
        private Android.App.Activity mainContext;
        /// <summary>
        /// Receiver registered by the latest GetDevices call, kept so that the next call can
        /// unregister it before it registers a new one.
        /// </summary>
        private Receiver receiver;

        public AndroidBluetoothService(Android.App.Activity context)
        {
            mainContext = context;
        }

        /// <summary>
        /// Returns paired devices only; the discovery receiver of the previous call is unregistered
        /// before a new one is registered, and its results are not used here.
        /// </summary>
        public override BTDevice[] GetDevices()
        {
            if (receiver != null)
                mainContext.UnregisterReceiver(receiver);
            receiver = new Receiver();

            // The same receiver instance is registered twice, once for each intent action, so it
            // gets both found-device and discovery-finished broadcasts.
            var filter = new IntentFilter(BluetoothDevice.ActionFound);
            mainContext.RegisterReceiver(receiver, filter);

            filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
            mainContext.RegisterReceiver(receiver, filter);

            BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;

            ICollection<BluetoothDevice> bondedDevices = btAdapter.BondedDevices;
            var soFarList = new List<BTDevice>();
            // Each bonded device becomes a BTDevice made of its name and hardware address. With no
            // bonded devices the result is an empty array, not null.
            if (bondedDevices.Count > 0)
            {
                foreach (BluetoothDevice device in bondedDevices)
                {
                    var x = new BTDevice(device.Name, device.Address);
                    soFarList.Add(x);
                }
            }
            return soFarList.ToArray();
        }

        protected override IBluetoothStream GetConnectionStream(BTDevice device, IBluetoothHandler handler)
        {
            var stream = new AndroidBluetoothStream(device, handler);

            BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;
            // Connect only schedules the connection task and returns at once. Progress reaches the
            // caller later, through the handler, as status, read and failure messages.
            stream.Connect(btAdapter);

            return stream;
        }

        private class Receiver : BroadcastReceiver
        {
            public Receiver()
            {
                Devices = new List<BluetoothDevice>();
            }

            public List<BluetoothDevice> Devices { get; private set; }

            /// <summary>
            /// Each broadcast clears the list first. After a found-device event the list holds only
            /// that one device, and after discovery finishes it is empty.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                var action = intent.Action;
                Devices.Clear();
                if (action == BluetoothDevice.ActionFound)
                {
                    var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    Devices.Add(device);
                }
                else if (action == BluetoothAdapter.ActionDiscoveryFinished)
                {
                }
            }
        }
    }
}
