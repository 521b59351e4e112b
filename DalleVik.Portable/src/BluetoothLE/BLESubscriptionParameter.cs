using Splat;
using System;
using System.Threading;

namespace DalleVik.Portable.BluetoothLE
{
    /// <summary>
    /// Represents a subscription to receive value changes for a BLE Device characteristic.
    /// </summary>
    public abstract class BLESubscriptionParameter : IEnableLogger, IDisposable
    {
        /// <summary>
        /// Gets a typed object that implements IBluetoothLEEnabled.
        /// </summary>
        /// <returns>A device object.</returns>
        public abstract D GetDevice<D>() where D : class, IBluetoothLEEnabled;

        /// <summary>
        /// Indicates whether values is valid.
        /// </summary>
        /// <returns>True if valid, otherwise false.</returns>
        public abstract bool IsValid();

        /// <summary>
        /// Gets the subscription's unique identifier comprising of the {device guid}.{characteristic guid} concatenated together.
        /// </summary>
        public String Key => $"{DeviceUuid}.{CharacteristicUuid}";

        /// <summary>
        /// Gets the Guid value of the device to subscribe to.
        /// </summary>
        public Guid DeviceUuid { get; protected set; } = Guid.Empty;

        /// <summary>
        /// Gets the Guid value of the characteristic to subscribe to.
        /// </summary>
        public Guid CharacteristicUuid { get; protected set; } = Guid.Empty;

        /// <summary>
        /// Gets the function that will receive notification of the device and characteristic's uuid and a stream of data bytes.
        /// </summary>
        public Action<String, byte[]> OnValueChanged { get; protected set; }

        /// <summary>
        /// Gets the time to wait before reporting a timeout.
        /// </summary>
        public TimeSpan? WaitTimeout { get; protected set; }

        /// <summary>
        /// Gets the action to perform upon timeout.
        /// </summary>
        public Action<BLESubscriptionParameter> WaitTimeoutAction { get; protected set; }

        /// <summary>
        /// Gets or sets the timer used to watch for inactivity timeout events.
        /// </summary>
        public Timer WaitTimer { get; set; }

        /// <summary>
        /// Gets or sets a DateTime value recording the last time a value was received.
        /// </summary>
        public DateTime LastNotificationReceived { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Gets the object's hash code ID value.
        /// </summary>
        public int HashCodeID => this.GetHashCode();

        /// <summary>
        /// Gets the DateTime value the object was created.
        /// </summary>
        public DateTime CreatedDate { get; protected set; }

        /// <summary>
        /// Disposes this object and it's resources.
        /// </summary>
        public void Dispose()
        {
            // Clearing WaitTimer makes a second Dispose a no-op. Only the timer is released; the
            // device and callbacks are left as they are.
            if (WaitTimer != null)
            {
                WaitTimer.Dispose();
                WaitTimer = null;
            }
        }
    }

    /// <summary>
    /// The typed version of BLESubscriptionParameter.
    /// </summary>
    public class BLESubscriptionParameter<T> : BLESubscriptionParameter where T : class, IBluetoothLEEnabled
    {
        /// <summary>
        /// Gets or sets the device to subscribe to.
        /// </summary>
        public T Device { get; protected set; }

        /// <summary>
        /// Creates an instance of a BLESubscriptionParameter.
        /// </summary>
        /// <param name="device">The device to subscribe to.</param>
        /// <param name="characteristicUuid">The characteristic for the device to subscribe to.</param>
        /// <param name="onValueChanged">The action to be called when change notification are received.</param>
        /// <param name="waitTimeout">The optional timeout to wait before reporting a timeout event.</param>
        /// <param name="waitTimeoutAction">The action to call when a timeout event is reported.</param>
        public BLESubscriptionParameter(T device, string characteristicUuid, Action<string, byte[]> onValueChanged, TimeSpan? waitTimeout = null, Action<BLESubscriptionParameter> waitTimeoutAction = null)
        {
            // A null device leaves DeviceUuid as Guid.Empty, so Key can still be built. IsValid
            // rejects such a subscription later.
            if (device != null)
            {
                // Guid.Parse throws on a null or non-GUID string, so a malformed device or
                // characteristic id fails here rather than in IsValid. Key joins the two GUIDs in
                // "D" form with a dot: 36 + 1 + 36 = 73 characters.
                DeviceUuid = Guid.Parse(device.BleDeviceIdentifier);
            }
            else
            {
                DeviceUuid = Guid.Empty;
            }
            Device = device;
            CharacteristicUuid = Guid.Parse(characteristicUuid);
            OnValueChanged = onValueChanged;
            WaitTimeout = waitTimeout;
            WaitTimeoutAction = waitTimeoutAction;

            // Local time, not UTC, so compare it only with other DateTime.Now values.
            CreatedDate = DateTime.Now;
        }

        /// <summary>
        /// Gets a typed object that implements IBluetoothLEEnabled.
        /// </summary>
        /// <returns>A device object.</returns>
        public override D GetDevice<D>()
        {
            // Returns null when the stored device is not a D, instead of throwing.
            return this.Device as D;
        }

        /// <summary>
        /// Indicates whether values is valid.
        /// </summary>
        /// <returns>True if valid, otherwise false.</returns>
        public override bool IsValid()
        {
            // Checks run in this order and stop at the first failure, so only the first problem is
            // logged.
            if (Device == null || string.IsNullOrEmpty(Device.BleDeviceIdentifier))
            {
                this.Log().Error("Subscription requires a Device with a valid BleDeviceIdentifier property value.");
                return false;
            }
            if (CharacteristicUuid == Guid.Empty)
            {
                this.Log().Error("Subscription requires a valid CharacteristicUuid property value.");
                return false;
            }
            if (OnValueChanged == null)
            {
                this.Log().Error("Subscription requires an action to handle changes to the characteristic's data.");
                return false;
            }

            // Both null and TimeSpan.MinValue mean no timeout. Any other value requires a
            // WaitTimeoutAction.
            if (WaitTimeout != null && WaitTimeout != TimeSpan.MinValue && WaitTimeoutAction == null)
            {
                this.Log().Error("Subscription requires a WaitTimeoutAction property value if WaitTimeout is specified.");
                return false;
            }

            return true;
        }
    }
}
