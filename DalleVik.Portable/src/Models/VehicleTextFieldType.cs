/*
 * Which vehicle text field is meant: the title or the VIN.
 */
namespace DalleVik.Portable.Models
{
    public enum VehicleTextFieldType
    {
        Title,
        Vin
    }
}
