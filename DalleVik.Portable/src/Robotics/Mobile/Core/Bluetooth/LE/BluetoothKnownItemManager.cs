/*
 * An empty class with only a parameterless constructor and no state.
 */
using Xamarin.Forms;

namespace Robotics.Mobile.Core.Bluetooth.LE
{
    public class BluetoothKnownItemManager
    {
        public BluetoothKnownItemManager()
        {
        }
    }
}
