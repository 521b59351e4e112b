/*
 * Declares a client that lists a vehicle's active alerts by VIN, leaving out deleted ones by
 * default, and deletes an alert by its notification type.
 */
using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
	public interface IConnectedVehicleActiveAlertClient
	{
        Task<List<ConnectedVehicleActiveAlert>> Get(string vin, bool includeDeleted = false);
        Task DeleteActiveAlert(string vin, string notificationType);
    }
}
