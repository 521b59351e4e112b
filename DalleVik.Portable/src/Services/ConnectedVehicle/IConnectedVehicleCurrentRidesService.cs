using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.WorkPoller;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    /// <summary>
    /// This service interface allows the consumer to retrieve active recordings from connected vehicles.
    /// </summary>
    public interface IConnectedVehicleCurrentRidesService
    {
        /// <summary>
        /// Raised with the new list whenever the active rides change.
        /// </summary>
        event EventHandler<List<ConnectedRideRecording>> ActiveRidesChanged;

        /// <summary>
        /// Property containing the current list of ActiveRides
        /// </summary>
        List<ConnectedRideRecording> ActiveRides { get; }

        /// <summary>
        /// Setting this changes how often active rides are polled.
        /// </summary>
        PollerFrequencyValue CurrentPollerFrequency { get; set; }

        /// <summary>
        /// Completes the ride in progress for the given VIN; the result reports success.
        /// </summary>
        Task<bool> CompleteRide(string vin);
    }
}
