/*
 * Holds a battery snapshot together with four flags saying which of its aspects changed.
 * StateChange is true when at least one flag is set. DisconnectedFromPowerSource is true only when
 * the power source changed and the snapshot now reports Battery.
 */
namespace DalleVik.Portable.Models
{
    public class BatteryStateChangeMessage
    {
        public BatteryStateChangeMessage(BatteryState batteryState, bool batteryPercentChange, bool isBatterySaveModeChange, bool batteryStatusChange, bool powerSourceChange)
        {
            BatteryState = batteryState;
            BatteryPercentChange = batteryPercentChange;
            IsBatterySaveModeChange = isBatterySaveModeChange;
            BatteryStatusChange = batteryStatusChange;
            PowerSourceChange = powerSourceChange;
        }

        public BatteryState BatteryState { get; private set; }

        public bool BatteryPercentChange { get; private set; }
        public bool IsBatterySaveModeChange { get; private set; }
        public bool BatteryStatusChange { get; private set; }
        public bool PowerSourceChange { get; private set; }

        public bool StateChange
        {
            get
            {
                // All four flags false gives false; any single flag true, such as only
                // BatteryPercentChange, makes the whole result true.
                return BatteryPercentChange ||
                IsBatterySaveModeChange ||
                BatteryStatusChange ||
                PowerSourceChange;
            }
        }

        /// <summary>
        /// The &amp;&amp; reads BatteryState.PowerSource only when PowerSourceChange is true, so
        /// BatteryState must be non-null in that case; any PowerSource other than Battery gives
        /// false.
        /// </summary>
        public bool DisconnectedFromPowerSource => PowerSourceChange && BatteryState.PowerSource == PowerSource.Battery;
    }
}
