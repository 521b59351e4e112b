/*
 * Turns Android GPS fixes into app location messages. Start registers the sensor with the system
 * location manager, which then calls OnLocationChanged. Each fix must pass the validator before it
 * is converted and raised through LocationUpdated, and Stop unregisters the sensor.
 */
using System;
using Android.Content;
using Android.Locations;
using Android.OS;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Droid.BackgroundProcess
{
    /// <summary>The phone's GPS: each accepted fix is raised as a location update.</summary>
    public class DroidGpsSensor : Java.Lang.Object, ILocationListener
    {
        readonly LocationManager locationManager;
        readonly IGpsValidator validator;

        public DroidGpsSensor(Context context, IGpsValidator validator)
        {
            // Stays null if the service is unavailable, and Start and Stop then do nothing.
            locationManager = context.GetSystemService(Context.LocationService) as LocationManager;
            this.validator = validator;
        }

        public event EventHandler<LocationUpdateMessage> LocationUpdated;

        public bool IsStarted { get; private set; }

        public static bool GpsEnabled => (Android.App.Application.Context.GetSystemService(Context.LocationService) as LocationManager)?.IsProviderEnabled(LocationManager.GpsProvider) ?? false;

        public void Start()
        {
            // Asks for GPS fixes about once every 1000 ms at most, with no minimum distance
            // between them.
            locationManager?.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 0, this);
            // IsStarted stays false when there is no location manager.
            IsStarted = locationManager != null;
        }

        public void Stop()
        {
            locationManager?.RemoveUpdates(this);
            IsStarted = false;
        }

        public void OnLocationChanged(Location location)
        {
            if (!validator.ValidateLocation(location))
                return;
            // The fix time is Unix milliseconds read as UTC, and accuracy is in meters. Heading
            // and speed are null when the fix has no bearing or speed, so a missing value is not
            // reported as 0.
            LocationUpdated?.Invoke(this, new LocationUpdateMessage(LocationSensor.PhoneGPS, DateTimeOffset.FromUnixTimeMilliseconds(location.Time).UtcDateTime, Distance.InMeters(location.Accuracy))
            {
                Position = new Position(location.Latitude, location.Longitude),
                Heading = location.HasBearing ? Angle.InDegrees(location.Bearing) : (Angle?)null,
                Speed = location.HasSpeed ? Speed.InMetersPerSecond(location.Speed) : (Speed?)null,
            });
        }

        public void OnProviderDisabled(string provider) { }

        public void OnProviderEnabled(string provider) { }

        public void OnStatusChanged(string provider, Availability status, Bundle extras) { }
    }

    /// <summary>Accepts every fix the GPS gives; the recorder's LocationFilter judges them.</summary>
    public class RideGpsValidator : IGpsValidator
    {
        /// <summary>
        /// Rejects only a null fix.
        /// </summary>
        public bool ValidateLocation(Location location) => location != null;
    }
}
