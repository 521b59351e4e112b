using System;
using System.Threading.Tasks;
using DalleVik.Portable.Ivi;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// This service is a wrapper around service signal, and works with the vehicle/vin that is connected.
    /// </summary>
    public interface IVehicleDisplayService
    {
        /// <summary>
        /// VIN of the connected display vehicle.
        /// </summary>
        string DisplayVin { get; }
        bool IsConnected { get; }
        bool CanSyncToVehicle { get; }
        /// <summary>
        /// Raised when CanSyncToVehicle changes, with its new value.
        /// </summary>
        event EventHandler<bool> OnCanSyncToVehicleChanged;

        Task SeekForDeviceAndConnect();
        /// <summary>
        /// Builds a display name that does not clash with names already used for type T.
        /// </summary>
        Task<string> CreateNonDuplicateDisplayName<T>(string name) where T : IIviSynchronizable;
        Task<bool> DetermineIfDuplicateName(ModelBase nameObject);
        /// <summary>
        /// nameOnIvi overrides the name shown on the display; the bool reports whether the push
        /// succeeded.
        /// </summary>
        Task<bool> PushItemToVehicle<T>(T item, string nameOnIvi = null) where T : IIviSynchronizable;
        /// <summary>
        /// Pulls new content from the vehicle display to the phone.
        /// </summary>
        Task SyncAllNewContentToPhone();
        Task PromptToAddVehicleToGarage();
    }
}
