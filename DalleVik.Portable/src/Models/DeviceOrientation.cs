/*
 * Device screen orientation; Unknown is declared first, so it is the zero default.
 */
namespace DalleVik.Portable.Models
{
    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }
}
