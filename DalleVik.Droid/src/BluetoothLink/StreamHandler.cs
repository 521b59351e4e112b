/*
 * Receives the messages AndroidBluetoothStream posts and passes each to the matching
 * IBluetoothHandler method, on the thread whose looper this handler was bound to when it was
 * created.
 */
using Android.OS;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Droid.Bluetooth;
using IBluetoothHandler = DalleVik.Portable.Bluetooth.IBluetoothHandler;
using DalleVik.Portable;
using System.Threading;
using Splat;

namespace DalleVik.Droid.BluetoothLink
{
    internal class StreamHandler : Handler, IEnableLogger
    {
        private IBluetoothHandler bluetoothHandler;

        public StreamHandler(IBluetoothHandler handler)
        {
            bluetoothHandler = handler;
        }

        public override void HandleMessage(Message msg)
        {
            // What holds a BluetoothMessages value; any value without a case here is ignored.
            switch ((BluetoothMessages)msg.What)
            {
                case BluetoothMessages.StatusChanged:
                    {
                        // Arg1 is the new state and Arg2 the previous one, the order in which the
                        // stream's State setter packs them.
                        var state = (ConnectionState)msg.Arg1;
                        var old = (ConnectionState)msg.Arg2;

                        this.Log().Debug("T#" + Thread.CurrentThread.ManagedThreadId + ": STATE " + old + " -> " + state);
                        bluetoothHandler.StatusChangedHandler(state, old);

                        break;
                    }

                case BluetoothMessages.Read:
                    {
                        // Obj is the byte array copied in _TryRead, sized to the bytes actually
                        // received.
                        var received = (byte[])msg.Obj;
                        bluetoothHandler.OnRead(received);
                        break;
                    }

                case BluetoothMessages.Failure:
                    {
                        bluetoothHandler.OnConnectFailure();
                        break;
                    }
            }
        }
    }
}
