/*
 * Wraps a Geofence with its YouthGeofenceData for list binding, or stands alone as an "add
 * geofence" placeholder entry. Most properties read straight through to the wrapped objects. Only
 * AddGeofenceOption and YouthGeofenceData raise change events. Replacing the data also raises
 * IsActive and Speeds, because both are read from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Models
{
    public class GeofenceDataWrapper : INotifyPropertyChanged
    {
        #region Public Properties

        public GeofenceDataWrapper Self => this;

        public bool AddGeofenceOption
        {
            get => addGeofenceOption;
            private set
            {
                if (addGeofenceOption == value)
                {
                    return;
                }
                addGeofenceOption = value;
                NotifyPropertyChanged(PropertyNames.AddGeofenceOption);
            }
        }

        /// <summary>
        /// Reads straight from the wrapped data. A wrapper built with the bool constructor has null
        /// data, so this and the other read-through properties are only usable on wrappers built
        /// from a geofence and data.
        /// </summary>
        public bool IsActive => data.IsActive;

        public string Name => geofence.Name;

        public Geofence GeofenceObject => geofence;

        /// <summary>
        /// Builds a new two-item list on each read: the inside maximum first, then the outside
        /// maximum. The unit is chosen by the static metric flag at read time, so an inside value
        /// of 20 becomes Speed.InMilesPerHour(20) under imperial units.
        /// </summary>
        public List<Speed> Speeds =>
            User.StaticUseMetricUnits
            ? new List<Speed> { Speed.InKilometersPerHour(data.MaxSpeedInside), Speed.InKilometersPerHour(data.MaxSpeedOutside) }
            : new List<Speed> { Speed.InMilesPerHour(data.MaxSpeedInside), Speed.InMilesPerHour(data.MaxSpeedOutside) };

        public YouthGeofenceData YouthGeofenceData
        {
            get => data;
            set
            {
                // Uses Equals, so an equal object is ignored and no notifications fire.
                if (Equals(data, value))
                {
                    return;
                }
                data = value;
                NotifyPropertyChanged(PropertyNames.IsActive);
                NotifyPropertyChanged(PropertyNames.Speeds);
                NotifyPropertyChanged(PropertyNames.YouthGeofenceData);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The field: target puts NonSerialized on the event's backing delegate, so subscribed
        /// handlers are not serialized with the wrapper.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DalleVik.Portable.Models.GeofenceDataWrapper" /> class.
        /// for <see cref="P:DalleVik.Portable.ViewModels.NewGeofencePageViewModel.GeofenceDataWrapper" />
        /// only.
        /// </summary>
        /// <param name="addGeofenceOption">if set to <c>true</c> [add geofence option].</param>
        public GeofenceDataWrapper(bool addGeofenceOption)
        {
            // No handler can be attached during construction, so this only stores the flag. A
            // false value equals the default and returns early.
            AddGeofenceOption = addGeofenceOption;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DalleVik.Portable.Models.GeofenceDataWrapper" /> class
        /// for <see cref="P:DalleVik.Portable.ViewModels.GeofenceListPageViewModel.GeofencesDataWrapperList" />
        /// </summary>
        /// <param name="geofence">The geofence.</param>
        /// <param name="data">The data.</param>
        /// <exception cref="T:System.ArgumentNullException"></exception>
        public GeofenceDataWrapper(Geofence geofence, YouthGeofenceData data)
        {
            // Null arguments are rejected up front, so the read-through properties can dereference
            // both fields.
            if (geofence == null)
            {
                throw new ArgumentNullException(nameof(geofence));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            this.geofence = geofence;
            this.data = data;

            // False equals the field's default, so the setter returns early and raises nothing.
            AddGeofenceOption = false;
        }

        #endregion

        #region Protected Methods

        protected void NotifyPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, eventArgs);
        }

        protected void NotifyPropertyChanged(string propertyName) => NotifyPropertyChanged(new PropertyChangedEventArgs(propertyName));

        #endregion

        #region Property Backings

        private Geofence geofence;
        private YouthGeofenceData data;
        private bool addGeofenceOption;

        #endregion
    }
}
