/*
 * Sources a location reading can come from. None is zero, the default.
 */
namespace DalleVik.Portable.Models.Messages
{
    public enum LocationSensor
    {
        None,
        Manual,
        PhoneGPS,
        Magnetometer,
        FuriousGPS
    }
}
