/*
 * Returns vehicle notifications for a VIN from local storage synchronously, from the remote
 * service asynchronously, or through a general asynchronous call, and sorts a given collection.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public interface IVehicleNotificationService
    {
        Task<ObservableCollection<VehicleNotification>> GetVehicleNotifications(string vin);
        ObservableCollection<VehicleNotification> GetLocalVehicleNotifications(string vin);
        Task<ObservableCollection<VehicleNotification>> GetRemoteVehicleNotifications(string vin);
        ObservableCollection<VehicleNotification> GetSortedCollection(ObservableCollection<VehicleNotification> collection);
    }
}
