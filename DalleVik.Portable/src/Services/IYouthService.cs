/*
 * Declares clearing either all geofence slots or the unused ones for a slot index, and each call
 * takes a passcode.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;


namespace DalleVik.Portable.Services
{
	public interface IYouthService
	{
		Task<MiniZeusSyncResult> ClearAllGeofenceSlots(string passcode);
		Task<MiniZeusSyncResult> ClearUnusedGeofenceSlots(string passcode, int geofenceSlotIndex);
	}
}
