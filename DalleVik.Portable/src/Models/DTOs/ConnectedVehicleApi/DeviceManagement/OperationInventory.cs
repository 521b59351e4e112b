/*
 * Plain holder for a software version and an update time, both strings.
 */
namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement
{
    public class OperationInventory
    {
        public string SoftwareVersion { get; set; }
        public string UpdatedTime { get; set; }
    }
}
