/*
 * Pairs a vehicle with an optional maintenance record; leaving the record out makes
 * MaintenanceRecord null, and both stay settable afterwards.
 */
namespace DalleVik.Portable.Models.Parameters
{
	public class MaintenanceRecordEditPageModelArguments
	{
		public MaintenanceRecordEditPageModelArguments(Vehicle vehicle, MaintenanceServiceRecord record = null)
		{
			Vehicle = vehicle;
			MaintenanceRecord = record;
		}

		public Vehicle Vehicle { get; set; }
		public MaintenanceServiceRecord MaintenanceRecord { get; set; }
	}
}
