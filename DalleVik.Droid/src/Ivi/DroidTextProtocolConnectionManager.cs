/*
 * Sets up the shared connection manager with a fixed service id and the TextProtocol connection
 * name in its constructor, leaving all other behaviour to the base class.
 */
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Util;
using DalleVik.Droid.Bluetooth;
using DalleVik.Portable.Bluetooth;

namespace DalleVik.Droid.Ivi
{
    [BroadcastReceiver(Enabled = false, Exported = true)]
    public class DroidTextProtocolConnectionManager : DroidConnectionManager
    {
        /// <summary>
        /// This string is passed to SetServiceID in the constructor.
        /// </summary>
        const string TextProtocolServiceId = "ac1285ea-54fd-562c-65e7-b10916861df4";

        public DroidTextProtocolConnectionManager() : base()
        {
            SetServiceID(TextProtocolServiceId);
            SetName(BluetoothConnectionName.TextProtocol);
        }
    }
}
