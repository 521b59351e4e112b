/*
 * Holds per-vehicle integration options as a bindable model: a restart lock delay, helmet
 * settings, a speed cap, an active geofence id and a list of youth geofence entries. Unlike
 * DynamicTutorial, VehicleNotification and YouthGeofenceData, these setters do not set IsChanged;
 * they only skip equal values and notify. Two read-only flags, IsPincodeRequired and
 * IsMaxSpeedSet, are derived from nullable fields, so the setters behind them notify them too.
 * Clone and PopulateClone copy every value and rebuild the geofence list from clones of each item.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PropertyChanged;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models
{
    [AddINotifyPropertyChangedInterface]
    public class VehicleIntegrationProperties : ModelBase, ICloneable<VehicleIntegrationProperties>
    {
        private HelmetBehaviorsEnum helmetDetectionBehavior;
        private int? restartLockDelay;
        private bool isHelmetRequired;
        private bool? isHelmetAware;
        private int? maxSpeed;
        private Guid? activeGeofenceId;
        private ObservableCollection<YouthGeofenceData> youthGeofenceData;

        public VehicleIntegrationProperties()
        {
            // The list starts as an empty collection, so YouthGeofenceData is not null on a new
            // instance.
            YouthGeofenceData = new ObservableCollection<YouthGeofenceData>();
        }

        /// <summary>
        /// Raised only from the HelmetDetectionBehavior setter, after the property notification,
        /// and only when the value actually changes.
        /// </summary>
        public event EventHandler HelmetDetectionBehaviorChanged;

        public int? RestartLockDelay
        {
            get => restartLockDelay;
            set
            {
                // This is a nullable comparison: null to null is equal and returns early, while
                // null to 0 counts as a change.
                if (RestartLockDelay == value) return;
                restartLockDelay = value;
                this.NotifyPropertyChanged(nameof(IsPincodeRequired));
                this.NotifyPropertyChanged(nameof(RestartLockDelay));
            }
        }

        public bool IsHelmetRequired
        {
            get => isHelmetRequired;
            set
            {
                if (isHelmetRequired == value) return;
                isHelmetRequired = value;
                this.NotifyPropertyChanged(nameof(IsHelmetRequired));
            }
        }

        public HelmetBehaviorsEnum HelmetDetectionBehavior
        {
            get => helmetDetectionBehavior;
            set
            {
                if (helmetDetectionBehavior == value) return;
                helmetDetectionBehavior = value;
                this.NotifyPropertyChanged(nameof(HelmetDetectionBehavior));
                HelmetDetectionBehaviorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool? IsHelmetAware
        {
            get => isHelmetAware;
            set
            {
                if (IsHelmetAware == value) return;
                isHelmetAware = value;
                this.NotifyPropertyChanged(nameof(IsHelmetAware));
            }
        }

        public int? MaxSpeed
        {
            get => maxSpeed;
            set
            {
                if (MaxSpeed == value) return;
                maxSpeed = value;
                this.NotifyPropertyChanged(nameof(IsMaxSpeedSet));
                this.NotifyPropertyChanged(nameof(MaxSpeed));
            }
        }
        
        public Guid? ActiveGeofenceId
        {
            get => activeGeofenceId;
            set
            {
                if (ActiveGeofenceId == value) return;
                activeGeofenceId = value;
                this.NotifyPropertyChanged(nameof(ActiveGeofenceId));
            }
        }

        public ObservableCollection<YouthGeofenceData> YouthGeofenceData
        {
            get => youthGeofenceData;
            set
            {
                // object.Equals falls back to reference equality for ObservableCollection. A
                // different collection holding the same items therefore still replaces the current
                // one and notifies.
                if (Equals(YouthGeofenceData, value)) return;
                youthGeofenceData = value;
                this.NotifyPropertyChanged(nameof(YouthGeofenceData));
            }
        }

        /// <summary>
        /// Only null means no pincode is required; a delay of 0 still makes this true.
        /// </summary>
        public bool IsPincodeRequired => RestartLockDelay != null;
        /// <summary>
        /// As with IsPincodeRequired, only null counts as unset, so a MaxSpeed of 0 makes this
        /// true.
        /// </summary>
        public bool IsMaxSpeedSet => MaxSpeed != null;

        public VehicleIntegrationProperties Clone()
        {
            var clone = new VehicleIntegrationProperties();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Values are copied through the target's setters. On an existing object, each differing
        /// value notifies there, and a changed HelmetDetectionBehavior raises the target's event;
        /// subscribers to the event are not copied. If the source's YouthGeofenceData is null, the
        /// target gets an empty collection.
        /// </summary>
        public void PopulateClone(VehicleIntegrationProperties clone)
        {
            clone.RestartLockDelay = RestartLockDelay;
            clone.IsHelmetRequired = IsHelmetRequired;
            clone.HelmetDetectionBehavior = HelmetDetectionBehavior;
            clone.IsHelmetAware = IsHelmetAware;
            clone.MaxSpeed = MaxSpeed;
            clone.ActiveGeofenceId = ActiveGeofenceId;
            clone.YouthGeofenceData = new ObservableCollection<YouthGeofenceData>(YouthGeofenceData
                ?.Select(a => a.Clone()) ?? Enumerable.Empty<YouthGeofenceData>());
        }
    }
}
