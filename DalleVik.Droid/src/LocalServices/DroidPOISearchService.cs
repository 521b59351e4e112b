using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using XLabs.Platform.Services;

namespace DalleVik.Droid.LocalServices
{
    /// <summary>
    /// Android point of interest search; offline, it answers with the points kept on the device within the radius.
    /// </summary>
    public class DroidPOISearchService : POISearchServiceBase
    {
        readonly PointOfInterestRepository repository;

        public DroidPOISearchService(INetwork network, PointOfInterestRepository repository) : base(network)
        {
            this.repository = repository;
        }

        public override async Task<List<PointOfInterest>> StartOfflinePOISearch(GeoCoordinate coordinate, int searchRadiusMeters)
        {
            var pois = (await repository.GetAll()).Where(p => coordinate.DistanceInMeters(p.GeoCoordinate) <= searchRadiusMeters).ToList();
            pois.ForEach(p => p.OfflineSource = true);
            return pois;
        }
    }
}
