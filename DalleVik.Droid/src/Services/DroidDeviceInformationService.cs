/*
 * Reports device facts to the shared app on Android: device type, orientation, network type,
 * signal strength, battery and power state, hardware and OS details, screen metrics, time zone and
 * whether animations should run. The constructor fetches the telephony and power services once
 * from MainActivity and keeps them. Each battery query registers a null receiver to read the
 * sticky battery-changed intent. Most readers catch every exception and return a fallback such as
 * -1, Unknown or false instead of throwing.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Util;

using Java.Interop;
using Java.Util;

using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Device;

using Xamarin.Forms;

using Application = Android.App.Application;
using BatteryStatus = DalleVik.Portable.Models.BatteryStatus;

namespace DalleVik.Droid.Services
{
    public class DroidDeviceInformationService : DeviceInformationServiceBase, IDeviceOSVersionService
    {
        private readonly TelephonyManager telephonyManager;
        private readonly PowerManager powerManager;

        /// <summary>
        /// MainActivity.Activity must already exist when this runs, because both system services
        /// are looked up through it. The event hub comes from the AppIoC container.
        /// </summary>
        public DroidDeviceInformationService() : base(AppIoC.Resolve<IEventHub>())
        {
            telephonyManager = MainActivity.Activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
            powerManager = MainActivity.Activity.GetSystemService(Context.PowerService) as PowerManager;
        }

        /// <summary>
        /// Screen size and density taken from the application context's resources and read fresh on
        /// each access. GetWidth, GetHeight and GetScale all go through it.
        /// </summary>
        public static DisplayMetrics Metrics => Application.Context.Resources.DisplayMetrics;

        bool IDeviceOSVersionService.LanguageChangedInCurrentInstance
        {
            get => base.LanguageChangedInCurrentInstance;
            set => base.LanguageChangedInCurrentInstance = value;
        }

        public override DeviceType GetDeviceType()
        {
            // Only the Tablet idiom maps to AndroidTablet; every other idiom is reported as a
            // phone.
            if (Device.Idiom == TargetIdiom.Tablet)
                return DeviceType.AndroidTablet;

            return DeviceType.AndroidPhone;
        }

        public override DeviceOrientation GetDeviceOrientation()
        {
            var windowManager = Application.Context.GetSystemService(Context.WindowService).JavaCast<Android.Views.IWindowManager>();
            var displayPixelMetrics = new DisplayMetrics();
            // Uses GetRealMetrics on the default display rather than Metrics. A 1080x2400 reading
            // is portrait, 2400x1080 is landscape, and equal width and height fall to portrait.
            windowManager.DefaultDisplay.GetRealMetrics(displayPixelMetrics);

            var devWidth = displayPixelMetrics.WidthPixels;
            var devHeight = displayPixelMetrics.HeightPixels;

            if (devWidth > devHeight)
                return DeviceOrientation.Landscape;

            return DeviceOrientation.Portrait;
        }

        public override string GetNetworkType()
        {
            // Xamarin says not to rely on even this for correct information: https://developer.xamarin.com/api/type/Android.Net.NetworkInfo/

            var result = telephonyManager.DataNetworkType;
            // The enum member name is upper-cased, so callers receive text rather than the numeric
            // network type.
            return result.ToString().ToUpper();
        }

        public override long GetSignalDecibels()
        {
            return ReadSignalStrenghtInDecibels();
        }

        public override int GetRemainingBatteryPercent()
        {
            try
            {
                using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                {
                    // Passing a null receiver registers nothing and returns the current sticky
                    // battery-changed intent. The using blocks dispose the filter and intent
                    // wrappers.
                    using (var battery = MainActivity.Activity.RegisterReceiver(null, filter))
                    {
                        var level = battery.GetIntExtra(BatteryManager.ExtraLevel, -1);
                        var scale = battery.GetIntExtra(BatteryManager.ExtraScale, -1);
                        // Integer arithmetic gives a whole percentage: level 45 with scale 100
                        // gives 45, and level 3 with scale 4 gives 75. Multiplying before dividing
                        // keeps precision. Any exception, such as a zero scale, returns -1.
                        return (level * 100) / scale;
                    }
                }
            }
            catch
            {
                return -1;
            }
        }

        public override BatteryStatus GetBatteryStatus()
        {
            try
            {
                using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                {
                    using (var battery = MainActivity.Activity.RegisterReceiver(null, filter))
                    {
                        var status = battery.GetIntExtra(BatteryManager.ExtraStatus, -1);
                        var isCharging = status == (int)Android.OS.BatteryStatus.Charging || status == (int)Android.OS.BatteryStatus.Full;
                        var chargePlug = battery.GetIntExtra(BatteryManager.ExtraPlugged, -1);
                        var usbCharge = chargePlug == (int)BatteryPlugged.Usb;
                        var acCharge = chargePlug == (int)BatteryPlugged.Ac;
                        var wirelessCharge = false;

                        wirelessCharge = chargePlug == (int)BatteryPlugged.Wireless;

                        // A plugged-in charger outranks the reported status. USB power with status
                        // Full still returns Charging, so Full is only reported when unplugged.
                        if (usbCharge || acCharge || wirelessCharge)
                            return BatteryStatus.Charging;

                        // Maps the platform status one to one. Any other value, including the -1
                        // default, becomes Unknown.
                        switch (status)
                        {
                            case (int)Android.OS.BatteryStatus.Charging:
                                return BatteryStatus.Charging;
                            case (int)Android.OS.BatteryStatus.Discharging:
                                return BatteryStatus.Discharging;
                            case (int)Android.OS.BatteryStatus.Full:
                                return BatteryStatus.Full;
                            case (int)Android.OS.BatteryStatus.NotCharging:
                                return BatteryStatus.NotCharging;
                            default:
                                return BatteryStatus.Unknown;
                        }
                    }
                }
            }
            catch
            {
                return BatteryStatus.Unknown;
            }
        }

        public bool IsOSVersionGreaterOrEqualTo(int majorVersion, int minorVersion)
        {
            // Compares the integer API level of the running platform with majorVersion. On API
            // level 30, a call with 29 or 30 returns true.
            return (int)Build.VERSION.SdkInt >= majorVersion;
        }

        public override PowerSource GetPowerSource()
        {
            try
            {
                using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                {
                    using (var battery = MainActivity.Activity.RegisterReceiver(null, filter))
                    {
                        var status = battery.GetIntExtra(BatteryManager.ExtraStatus, -1);
                        var isCharging = status == (int)Android.OS.BatteryStatus.Charging || status == (int)Android.OS.BatteryStatus.Full;
                        var chargePlug = battery.GetIntExtra(BatteryManager.ExtraPlugged, -1);
                        var usbCharge = chargePlug == (int)BatteryPlugged.Usb;
                        var acCharge = chargePlug == (int)BatteryPlugged.Ac;
                        var wirelessCharge = false;

                        // An unplugged value of 0, or a -1 default when the plug extra is missing,
                        // matches no plug type and reports Battery. Otherwise the first match in
                        // the order AC, USB, wireless decides the result.
                        wirelessCharge = chargePlug == (int)BatteryPlugged.Wireless;

                        // 1. Battery.
                        if (!(usbCharge || acCharge || wirelessCharge))
                            return PowerSource.Battery;

                        // 2. AC
                        if (acCharge)
                            return PowerSource.Ac;

                        // 3. USB
                        if (usbCharge)
                            return PowerSource.Usb;

                        // 4. Wireless
                        if (wirelessCharge)
                            return PowerSource.Wireless;

                        // 5. Other
                        return PowerSource.Other;
                    }
                }
            }
            catch
            {
                // Any exception while reading the battery intent yields Unknown.
                return PowerSource.Unknown;
            }
        }
        public override bool IsPowerSaveMode()
        {
            // Read live from the PowerManager fetched in the constructor. AreAnimationsEnabled
            // also relies on it.
            return powerManager.IsPowerSaveMode;
        }
        public override string GetHardwareVersion()
        {
            return Build.Hardware;
        }

        public override string GetFirmwareVersion()
        {
            // The user-visible Android release string, as opposed to the numeric API level used by
            // IsOSVersionGreaterOrEqualTo.
            return Build.VERSION.Release;
        }

        public override double GetWidth()
        {
            return Metrics.WidthPixels;
        }

        public override double GetHeight()
        {
            return Metrics.HeightPixels;
        }

        public override double GetScale()
        {
            // Density is the pixels-per-dp factor, for example 2.0 on a screen where one dp spans
            // two pixels.
            return Metrics.Density;
        }

        public override string GetManufacturer()
        {
            return Build.Manufacturer;
        }

        public override string GetTimeZone()
        {
            // Returns the ID string of the Java default time zone rather than a numeric offset.
            return Java.Util.TimeZone.Default.ID;
        }

        public override bool AreAnimationsEnabled()
        {
            // Power-save mode overrides the animator setting and always disables animations.
            if (IsPowerSaveMode())
                return false;

            try
            {
                // Only an exact 0.0 scale disables animations. A scale of 0.5, or a missing
                // setting that returns the -1 default, still gives true.
                return Settings.Global.GetFloat(MainActivity.Activity.ContentResolver, Settings.Global.AnimatorDurationScale, -1) != 0.0f;
            }
            catch
            {
                // Either an ArgumentException if the name doesn't refer to an existing System.Provider.Settings.Global field or
                // the property value isn't a naturally a float.
                // In both cases it means that something is really wrong and we should default to not animating.
                return false;
            }
        }

        private long ReadSignalStrenghtInDecibels()
        {
            // Sentinel returned when no registered cell reports a reading or the cell list can't
            // be read.
            long deciBels = -9999;

            try
            {
                // Keeps the strongest dBm among registered CDMA, GSM, LTE and WCDMA cells. With
                // LTE at -95 and GSM at -80, the result is -80. Unregistered cells and other cell
                // types are skipped.
                foreach (var cellInfo in telephonyManager.AllCellInfo)
                {
                    if (cellInfo.IsRegistered)
                    {
                        if (cellInfo is CellInfoCdma)
                        {
                            var cdma = cellInfo as CellInfoCdma;
                            if (cdma.CellSignalStrength.Dbm > deciBels)
                            {
                                deciBels = cdma.CellSignalStrength.Dbm;
                            }
                        }
                        else if (cellInfo is CellInfoGsm)
                        {
                            var gsm = cellInfo as CellInfoGsm;
                            if (gsm.CellSignalStrength.Dbm > deciBels)
                            {
                                deciBels = gsm.CellSignalStrength.Dbm;
                            }
                        }
                        else if (cellInfo is CellInfoLte)
                        {
                            var lte = cellInfo as CellInfoLte;
                            if (lte.CellSignalStrength.Dbm > deciBels)
                            {
                                deciBels = lte.CellSignalStrength.Dbm;
                            }
                        }
                        else if (cellInfo is CellInfoWcdma)
                        {
                            var wcdma = cellInfo as CellInfoWcdma;
                            if (wcdma.CellSignalStrength.Dbm > deciBels)
                            {
                                deciBels = wcdma.CellSignalStrength.Dbm;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // An exception part-way through the loop keeps the best value found before it.
            return deciBels;
        }
    }
}
