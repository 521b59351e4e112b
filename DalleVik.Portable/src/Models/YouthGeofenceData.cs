/*
 * Holds the speed limits inside and outside one geofence, its id and an active flag as a bindable
 * model. It is used as the item type of VehicleIntegrationProperties.YouthGeofenceData. Each
 * setter skips equal values, sets IsChanged and notifies. Clone creates a new instance and fills
 * it through PopulateClone, which ends by calling ModelBase's PopulateClone.
 */
using System;
using PropertyChanged;

namespace DalleVik.Portable.Models
{
    [AddINotifyPropertyChangedInterface]
    public class YouthGeofenceData : ModelBase, ICloneable<YouthGeofenceData>
    {
        private bool isActive;
        private int maxSpeedInside;
        private int maxSpeedOutside;
        private Guid geofenceId;

        public int MaxSpeedInside
        {
            get => maxSpeedInside;
            set
            {
                if(maxSpeedInside == value) return;
                maxSpeedInside = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(MaxSpeedInside));
            }
        }

        public int MaxSpeedOutside
        {
            get => maxSpeedOutside;
            set
            {
                if(maxSpeedOutside == value) return;
                maxSpeedOutside = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(MaxSpeedOutside));
            }
        }
        
        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive == value) return;
                isActive = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(IsActive));
            }
        }

        public Guid GeofenceId
        {
            get => geofenceId;
            set
            {
                if(geofenceId == value) return;
                geofenceId = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(GeofenceId));
            }
        }

        public void PopulateClone(YouthGeofenceData clone)
        { 
            clone.MaxSpeedInside = MaxSpeedInside;
            clone.MaxSpeedOutside = MaxSpeedOutside;
            // This writes the clone's field directly rather than going through its IsActive
            // setter. Copying this value therefore sets no IsChanged and raises no IsActive
            // notification on the clone.
            clone.isActive = isActive;
            clone.GeofenceId = GeofenceId;
            
            // Runs after the four copies above, so the clone's IsChanged has already been set by
            // any of the three setters whose value differed.
            base.PopulateClone(clone);
        }
        #region Implementation of ICloneable<out YouthGeofenceData>

        public YouthGeofenceData Clone()
        {
            var clone = new YouthGeofenceData();
            PopulateClone(clone);
            return clone;
        }

        #endregion
    }
}
