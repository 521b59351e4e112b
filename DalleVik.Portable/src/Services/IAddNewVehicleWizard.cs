using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Drives adding a discovered vehicle to the garage.
    /// </summary>
    public interface IAddNewVehicleWizard
    {
        /// <summary>
        /// Called when the vehicle connection is lost.
        /// </summary>
        void HasDisconnected();

        /// <summary>
        /// Event that gets raised when we're attempted to add a <see cref="Vehicle"/> to a <see cref="Garage"/>.
        /// </summary>
        event EventHandler<Vehicle> AddVehicleEvent;

        /// <summary>
        /// Whether a scan for a vehicle was started manually.
        /// </summary>
        bool IsManuallyScanningForVehicle { get; set; }

        /// <summary>
        /// Asks the user to confirm if we are to add a <paramref name="vin"/> to a <see cref="Garage"/>.
        /// </summary>
        /// <param name="vin"></param>
        /// <returns></returns>
        Task AskToAddVehicleIfNotExistsInGarage(string vin);
    }
}
