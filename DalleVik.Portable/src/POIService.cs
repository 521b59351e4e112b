/*
 * Serves points of interest from the local repository. Listing first runs the sponsor sync so the
 * store is refreshed before it is read.
 */
namespace DalleVik.Portable
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Storage;

    public class POIService : IPOIService
    {
        private readonly PointOfInterestRepository pointOfInterestRepository;

        private readonly POISynchronizer poiSynchronizer;

        public POIService(PointOfInterestRepository pointOfInterestRepository, POISynchronizer poiSynchronizer)
        {
            this.pointOfInterestRepository = pointOfInterestRepository;
            this.poiSynchronizer = poiSynchronizer;
        }

        public async Task<IEnumerable<PointOfInterest>> GetPremiumPOIList()
        {
            // We only sync sponsors here to make sure that we have something saved in local database
            await this.poiSynchronizer.Synchronize();

            return await this.pointOfInterestRepository.GetAll(false);
        }

        /// <summary>
        /// Reads local storage only and runs no sync, so the result is whatever was last stored.
        /// </summary>
        public async Task<PointOfInterest> Get(string id)
        {
            return await this.pointOfInterestRepository.Get(id, false);
        }
    }
}
