/*
 * Feeds phone GPS fixes into the shared location logic and answers device questions: whether
 * location is on, and which city a coordinate lies in.
 */
using System.Linq;
using Android.Locations;
using DalleVik.Droid.BackgroundProcess;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Droid.LocalServices
{
    /// <summary>The phone's location: each GPS fix goes through the shared location filters.</summary>
    public class DroidLocationService : LocationServiceBase
    {
        readonly DroidGpsSensor gps = new DroidGpsSensor(Android.App.Application.Context, new RideGpsValidator());

        public DroidLocationService(IEventHub eventHub)
        {
            // The hub is set before subscribing and starting, so it is in place when the first fix
            // arrives.
            SetEventHub(eventHub);
            gps.LocationUpdated += (_, update) => ReportGpsUpdate(update);
            gps.Start();
        }

        /// <summary>
        /// True when GPS or the network provider is on; a missing location manager counts as off.
        /// </summary>
        public override bool IsLocationServiceEnabled() => HasGpsModuleEnabled()
            || ((LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService))?.IsProviderEnabled(LocationManager.NetworkProvider) == true;

        public override bool HasGpsModuleEnabled() => DroidGpsSensor.GpsEnabled;

        public override string GetCityName(GeoCoordinate coordinate) =>
            new Geocoder(Android.App.Application.Context).GetFromLocation(coordinate.Latitude, coordinate.Longitude, 1)?.FirstOrDefault()?.Locality;
    }
}
