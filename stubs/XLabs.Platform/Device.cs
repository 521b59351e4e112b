// Stand-in for XLabs.Platform's device and display services: this machine, with a phone screen of 1080 x 2340 pixels at 440 dpi, whose orientation is the one Xamarin.Forms' device info follows as the phone turns.
using System;
using System.Runtime.InteropServices;
using XLabs.Enums;

namespace XLabs.Enums
{
    public enum Orientation { None, Portrait, Landscape }
}

namespace XLabs.Platform.Device
{
    public interface IDisplay
    {
        int Height { get; }
        int Width { get; }
        double Xdpi { get; }
        double Ydpi { get; }
    }

    public interface IDevice
    {
        IDisplay Display { get; }
        Orientation Orientation { get; }
        string Manufacturer { get; }
        string HardwareVersion { get; }
        string FirmwareVersion { get; }
    }

    public static class DisplayExtensions
    {
        public static double ScreenWidthInches(this IDisplay display) => display.Width / display.Xdpi;

        public static double ScreenHeightInches(this IDisplay display) => display.Height / display.Ydpi;
    }

    public static class DeviceExtensions
    {
        public static bool IsInPortrait(this IDevice device) => device.Orientation == Orientation.Portrait;

        public static bool IsInLandscape(this IDevice device) => device.Orientation == Orientation.Landscape;
    }

    public class Display : IDisplay
    {
        public int Height => 2340;
        public int Width => 1080;
        public double Xdpi => 440;
        public double Ydpi => 440;
    }

    public class AndroidDevice : IDevice
    {
        public static IDevice CurrentDevice { get; } = new AndroidDevice();

        public IDisplay Display { get; } = new Display();
        public Orientation Orientation => Xamarin.Forms.Device.Info.CurrentOrientation == Xamarin.Forms.Internals.DeviceOrientation.Landscape ? Orientation.Landscape : Orientation.Portrait;
        /// <summary>
        /// Gives this machine's name, where XLabs reports the phone maker from Android's build
        /// info.
        /// </summary>
        public string Manufacturer => Environment.MachineName;
        /// <summary>
        /// Gives the OS architecture, such as X64, not the hardware name XLabs reads from Android's
        /// build info.
        /// </summary>
        public string HardwareVersion => RuntimeInformation.OSArchitecture.ToString();
        public string FirmwareVersion => Environment.OSVersion.Version.ToString();
    }
}
