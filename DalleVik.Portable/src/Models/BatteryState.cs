/*
 * Holds a snapshot of the device battery and compares two snapshots to report which aspects
 * changed.
 */
namespace DalleVik.Portable.Models
{
	public class BatteryState
	{
		public BatteryState(int batteryPercent, BatteryStatus batteryStatus, PowerSource powerSource, bool isBatterySaveMode)
		{
			BatteryPercent = batteryPercent;
			IsBatterySaveMode = isBatterySaveMode;
			BatteryStatus = batteryStatus;
			PowerSource = powerSource;
		}

		public int BatteryPercent { get; private set; }
		public bool IsBatterySaveMode { get; private set; }
		public BatteryStatus BatteryStatus { get; private set; }
		public PowerSource PowerSource { get; private set; }

		/// <summary>
		/// Compares this state (the old one) with newState on four separate flags: save mode,
		/// low-battery status under the given threshold, battery status and power source. It
		/// returns them together with newState. The low flag is set only when the state crosses the
		/// threshold. With threshold 15, going from 16% to 15% sets it, and going from 15% to 10%
		/// does not.
		/// </summary>
		public BatteryStateChangeMessage CalculateStateChangeInformation(BatteryState newState, int lowBatteryThreshold)
		{
			var batterySaveStateChanged = false;
			if (newState.IsBatterySaveMode != IsBatterySaveMode)
			{
				batterySaveStateChanged = true;
			}

			var batteryLowStateChanged = false;
			var newStateIsBatteryLow = newState.IsBatteryLow(lowBatteryThreshold);
			var currentStateIsBatteryLow = IsBatteryLow(lowBatteryThreshold);

			if (newStateIsBatteryLow != currentStateIsBatteryLow)
			{
				batteryLowStateChanged = true;
			}

			var batteryStatusChanged = false;
			if (BatteryStatus != newState.BatteryStatus)
			{
				batteryStatusChanged = true;
			}

			var powerSourceChanged = false;
			if (PowerSource != newState.PowerSource)
			{
				powerSourceChanged = true;
			}
			return new BatteryStateChangeMessage(newState, batteryLowStateChanged, batterySaveStateChanged, batteryStatusChanged, powerSourceChanged);
		}

		/// <summary>
		/// The comparison is inclusive: with a threshold of 20, a battery at 20% counts as low.
		/// </summary>
		public bool IsBatteryLow(int lowBatteryPercentThreshold)
		{
			return BatteryPercent <= lowBatteryPercentThreshold;
		}
	}
}
