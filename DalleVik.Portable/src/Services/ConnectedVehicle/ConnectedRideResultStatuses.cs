/*
 * Lists the result statuses for connected-ride requests, from Success through the failure cases to
 * Unknown. Newtonsoft.Json converts the enum through the TolerantEnumConverter named in its
 * attribute.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum ConnectedRideResultStatuses
    {
        Success,
        NoVehicleAccess,
        VehicleSettingsDisabled,
        VehicleDeviceNotFound,
        NoRide,
        NoLocations,
        SourceSystemFailed,
        UpdatedRideDetails,
        Unknown,
    }
}
