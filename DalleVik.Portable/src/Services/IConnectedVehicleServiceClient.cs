/*
 * Client contract for the connected vehicle API. It covers vehicle location history, connection
 * status for a list of VINs, the operation inventory of one vehicle, and eligibility checks that
 * need both a VIN and a model id. The location lookup comes in four overloads: by count with an
 * optional since time, by a start and stop time range, by one request object, or by many requests
 * at once.
 */
using DalleVik.Portable.Models;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using DalleVik.Portable.Models.ConnectedVehicle;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Extended Connected Vehicle API client interface.
    /// </summary>
    public interface IConnectedVehicleServiceClient
    {

        /// <summary>
        /// count defaults to 1, so a call with only a VIN asks for a single location.
        /// </summary>
        Task<List<ConnectedVehicleLocation>> GetVehicleLocations(string vin, int count = 1, DateTime? since = null, bool? cached = null);
        Task<IEnumerable<ConnectedVehicleLocation>> GetVehicleLocations(string vin, DateTime start, DateTime? stop = null, int? size = null);
        Task<List<ConnectedVehicleLocation>> GetVehicleLocations(ConnectedVehicleLocationRequest request);
        /// <summary>
        /// The batch overload returns a dictionary of location lists keyed by string.
        /// </summary>
        Task<Dictionary<string, List<ConnectedVehicleLocation>>> GetVehicleLocations(IEnumerable<ConnectedVehicleLocationRequest> requests);
        Task<List<ConnectedDeviceResponse>> GetVehiclesConnectedStatus(List<string> vins);
        Task<DeviceInventoryResponse> GetOperationInventoryByVehicle(string vin);

        Task<ConnectedDeviceResponse> GetVehicleEligibilityStatus(string vin, string modelId);
    }
}
