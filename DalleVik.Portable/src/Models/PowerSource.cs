/*
 * Power source kinds with fixed codes; Unknown is zero.
 */
namespace DalleVik.Portable.Models
{
    public enum PowerSource
    {
        Unknown = 0,
        Other = 1,
        Ac = 2,
        Battery = 3,
        Usb = 4,
        Wireless = 5
    }
}
