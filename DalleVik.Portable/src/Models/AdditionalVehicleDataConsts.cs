/*
 * Holds the string value that marks a vehicle as electric in additional vehicle data.
 */
namespace DalleVik.Portable.Models
{
    public static class AdditionalVehicleDataConsts
    {
        public const string ElectricVehicleFlag = "electric";
    }
}
