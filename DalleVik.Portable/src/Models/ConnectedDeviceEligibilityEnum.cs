/*
 * States whether a connected device is connected, disconnected, not eligible or unknown, using
 * fixed codes.
 */
namespace DalleVik.Portable.Models
{
    public enum ConnectedDeviceEligibilityEnum
    {
        Connected = 0,
        Disconnected = 1,
        NotEligible = 2,
        Unknown = 3
    }
}
