/*
 * Categories of vehicle notifications. Advisory is the zero default.
 */
namespace DalleVik.Portable.Models
{
    public enum VehicleNotificationType
    {
        Advisory,
        Emissions,
        ProductCompliance,
        Regular,
        Safety
    }
}
