/*
 * Tracks the current AppSku ride type and raises RideTypeChanged with a sku. OnReady is a Task
 * that callers can await.
 */
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IRideTypeService
    {
        event EventHandler<AppSku> RideTypeChanged;
        AppSku CurrentRideType { get; }
        bool UserHasChosenRideType { get; }
        bool IsEnabled { get; }
        Task UpdateCurrentRideType(AppSku sku);
        Task OnReady { get; }
    }
}
