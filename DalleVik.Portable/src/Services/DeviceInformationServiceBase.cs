/*
 * The base class of the platform device services. Subclasses supply raw readings, and this class
 * builds orientation checks and sizes on top of them. It can also poll the battery on a timer,
 * keeping the previous reading and publishing a message through the event hub only when the new
 * reading differs in a way the message reports. The extension class turns pixel sizes into
 * device-independent units by dividing by the scale.
 */
using System;
using System.Threading;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Device facts read by the platform subclass; sizes are in pixels, the Scaled ones in device-independent units.
    /// </summary>
    public abstract class DeviceInformationServiceBase
    {
        private readonly IEventHub eventHub;
        private Timer batteryTimer;
        private BatteryState lastBatteryState;

        protected DeviceInformationServiceBase(IEventHub eventHub)
        {
            this.eventHub = eventHub;
        }

        public bool LanguageChangedInCurrentInstance
        {
            // The flag is kept on the event hub rather than here, so every holder of the same hub
            // sees one value.
            get => eventHub.LanguageChangedInCurrentInstance;
            set => eventHub.LanguageChangedInCurrentInstance = value;
        }

        public double Width => GetWidth();
        public double Height => GetHeight();
        public bool IsDevicePortrait => GetDeviceOrientation() == DeviceOrientation.Portrait;
        public bool IsDeviceLandscape => GetDeviceOrientation() == DeviceOrientation.Landscape;
        /// <summary>
        /// Computed as GetHeight() divided by GetScale(), so it is the scaled height of the whole
        /// device.
        /// </summary>
        public double ContentPageHeight => this.ScaledHeight();

        public abstract DeviceType GetDeviceType();
        public abstract DeviceOrientation GetDeviceOrientation();
        public abstract string GetNetworkType();
        public abstract long GetSignalDecibels();
        public abstract int GetRemainingBatteryPercent();
        public abstract BatteryStatus GetBatteryStatus();
        public abstract PowerSource GetPowerSource();
        public abstract bool IsPowerSaveMode();
        public abstract string GetHardwareVersion();
        public abstract string GetFirmwareVersion();
        public abstract double GetWidth();
        public abstract double GetHeight();
        public abstract double GetScale();
        public abstract string GetManufacturer();
        public abstract string GetTimeZone();
        public abstract bool AreAnimationsEnabled();

        /// <summary>
        /// Polls the battery every interval and publishes a BatteryStateChangeMessage when something changed.
        /// </summary>
        public void StartBatteryStateMonitor(int lowBatteryThresholdPercent, int intervalMilliseconds)
        {
            // Stops any timer that is still running, so at most one monitor polls at a time and a
            // restart can change the threshold or interval.
            StopBatteryStateMonitor();
            // Clears the baseline, so a restart does not compare against a reading left from a
            // monitor that has been stopped.
            lastBatteryState = null;
            // A due time of 0 runs the first check at once, and after that the check runs every
            // interval on a thread-pool thread. The threshold is captured by the callback for the
            // life of this timer.
            batteryTimer = new Timer(_ => CheckBatteryState(lowBatteryThresholdPercent), null, 0, intervalMilliseconds);
        }

        public void StopBatteryStateMonitor()
        {
            batteryTimer?.Dispose();
            batteryTimer = null;
        }

        private void CheckBatteryState(int lowBatteryThresholdPercent)
        {
            var state = new BatteryState(GetRemainingBatteryPercent(), GetBatteryStatus(), GetPowerSource(), IsPowerSaveMode());
            var last = lastBatteryState;
            lastBatteryState = state;
            // The first tick of a monitor only records its baseline, so nothing is published until
            // the second reading.
            if (last == null)
                return;
            var message = last.CalculateStateChangeInformation(state, lowBatteryThresholdPercent);
            // Whatever the comparison returns is published only when its StateChange flag is set,
            // so an unchanged battery sends nothing. Publishing happens on the timer's thread.
            if (message.StateChange)
                eventHub.Publish(message);
        }
    }
}

namespace DalleVik.Portable
{
    using DalleVik.Portable.Services;

    public static class DeviceInformationServiceExtension
    {
        /// <summary>
        /// For example, 1080 px at scale 3 gives 360. A scale of 0 divides a double by zero and
        /// gives infinity, or NaN for a width of 0.
        /// </summary>
        public static double ScaledWidth(this DeviceInformationServiceBase device) => device.GetWidth() / device.GetScale();
        public static double ScaledHeight(this DeviceInformationServiceBase device) => device.GetHeight() / device.GetScale();
        /// <summary>
        /// For a 1080 by 2340 px screen at scale 3, the scaled sizes are 360 and 780, so
        /// SmallerDimension gives 360 and LargerDimension gives 780 in either orientation.
        /// </summary>
        public static double SmallerDimension(this DeviceInformationServiceBase device) => Math.Min(device.ScaledWidth(), device.ScaledHeight());
        public static double LargerDimension(this DeviceInformationServiceBase device) => Math.Max(device.ScaledWidth(), device.ScaledHeight());
    }
}
