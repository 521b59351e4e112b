/*
 * Carries a vehicle, optional youth geofence data and an optional existing geofence to the
 * geofence editor. The two shorter constructors chain into the full one, passing null for the
 * omitted data and false for the edit flag, so only the full form can mark an existing geofence
 * for editing.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Models
{
    public class EditGeofenceArguments
    {
        public EditGeofenceArguments(Vehicle vehicle) : this(vehicle, youthGeofenceData: null, geofence: null, false)
        {
        }

        public EditGeofenceArguments(Vehicle vehicle, YouthGeofenceData youthGeofenceData) : this(vehicle, youthGeofenceData, geofence: null, false)
        {
        }

        public EditGeofenceArguments(Vehicle vehicle, YouthGeofenceData youthGeofenceData, Geofence geofence, bool editExistingGeofence = false)
        {
            YouthGeofenceData = youthGeofenceData;
            Vehicle = vehicle;
            Geofence = geofence;
            EditExistingGeofence = editExistingGeofence;
        }

        public Vehicle Vehicle { get; set; }
        public YouthGeofenceData YouthGeofenceData { get; set; }
        public Geofence Geofence { get; set; }
        /// <summary>
        /// This property is get-only, so the flag can be set only through the constructor; the
        /// other properties stay writable for the receiving page.
        /// </summary>
        public bool EditExistingGeofence { get; }
        public PageModelBase NavigationSourcePage { get; set; }
        /// <summary>
        /// Starts false and is changed only by code holding this arguments object.
        /// </summary>
        public bool GeofenceModified { get; set; }
    }
}
