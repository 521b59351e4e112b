/*
 * Declares the remote client for in-progress connected rides, keyed by VIN. It fetches rides for
 * pairs of a VIN and an optional date, and it completes, discards or deletes a current ride.
 */
using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehicleCurrentRidesServiceClient
    {
        Task<IEnumerable<ConnectedRideRecording>> Get(IEnumerable<Tuple<string, DateTime?>> vinsWithDates);

        Task<bool> CompleteRide(string vin);

        Task DiscardRide(string vin, CancellationTokenSource tokenSource = null);

        Task DeleteCurrentRide(string vin, CancellationTokenSource tokenSource = null);
    }
}
