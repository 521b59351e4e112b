/*
 * Carries an optional geofence and a flag for whether the edit page should follow. Values are
 * fixed at construction, and both shorter constructors delegate to the full one.
 */
namespace DalleVik.Portable.Models.Parameters
{
	public class GeofenceSelectionArguments
	{
		public GeofenceSelectionArguments(bool shouldShowEditPageWhenDone)
			: this(null, shouldShowEditPageWhenDone)
		{
		}
		public GeofenceSelectionArguments(Geofence geofence)
			: this(geofence, false)
		{
		}

		public GeofenceSelectionArguments(Geofence geofence, bool shouldShowEditPageWhenDone)
		{
			Geofence = geofence;
			ShouldShowEditPageWhenDone = shouldShowEditPageWhenDone;
		}

		public Geofence Geofence { get; private set; }
		public bool ShouldShowEditPageWhenDone { get; private set; }
	}
}
