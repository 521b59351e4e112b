/*
 * Android offline map service that passes its dependencies and the constant 950000000L to
 * OfflineMapService. It then applies the base class's MaximumTiles value as Mapbox's offline tile
 * count limit.
 */
using Android.App;
using Com.Mapbox.Android.Core.Location;
using Com.Mapbox.Mapboxsdk.Offline;
using Naxam.Controls.Forms;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Xamarin.Essentials;

namespace DalleVik.Droid.LocalServices
{
    public class DroidOfflineMapService : OfflineMapService
    {
        public DroidOfflineMapService(IOfflineStorageService mapboxService, IGeocodeService cityService,
            IXamarinEssentialsService essentialsService, IConfigurationService configService, INetworkConnectivityService connectivityService, IRideTypeService rideTypeService, IEventHub eventHub, IThreadInvocationHelper threadHelper) 
            : base(950000000L, mapboxService, cityService, essentialsService, configService, connectivityService, rideTypeService, eventHub, threadHelper)
        {
            Setup();
        }

        public override void Setup()
        {
            // The limit is set on the OfflineManager instance for the application context, not on
            // a single offline region.
            OfflineManager.GetInstance(Application.Context).SetOfflineMapboxTileCountLimit(MaximumTiles);
        }
    }
}
