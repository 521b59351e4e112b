namespace DalleVik.Portable.Converters
{
    /// <summary>The device-profile icon of a garage item, as <see cref="VehicleToDeviceProfileIconConverter"/> gives it.</summary>
    public class EquipmentToIconConverter : VehicleToDeviceProfileIconConverter
    {
    }
}
