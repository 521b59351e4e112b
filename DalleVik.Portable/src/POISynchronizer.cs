/*
 * Mirrors sponsor points of interest from a place service into the local repository. Each run asks
 * for changes since a date held by the configuration service. Active entries are written and
 * inactive ones that are stored locally are deleted. The run then moves that date forward, so the
 * next call starts from where this one began.
 */
namespace DalleVik.Portable
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using DalleVik.Portable.Models;
    using DalleVik.Portable.Services;
    using DalleVik.Portable.Storage;

    using Xamarin.Essentials;

    using Splat;
    using Polaris.ConnectedVehicle.Contracts;

    public class POISynchronizer : IEnableLogger
    {
        private PointOfInterestRepository pointOfInterestRepository;

        private IConfigurationService configService;

        private IPlaceServiceClient serviceClient;


        public POISynchronizer(
            PointOfInterestRepository pointOfInterestRepository,
            IConfigurationService configService,
            IPlaceServiceClient serviceClient)
        {
            this.pointOfInterestRepository = pointOfInterestRepository;
            this.configService = configService;
            this.serviceClient = serviceClient;
        }

        /// <summary>
        /// Pulls sponsors changed since the last sync. Active ones are upserted, and the rest that are
        /// stored are removed. The stored sync date moves forward only after a successful
        /// download, so a failure makes the next call retry the same window.
        /// </summary>
        public async Task Synchronize()
        {
            var syncFrom = this.configService.CurrentConfiguration.PointOfInterestLastUpdatedDate;
            var currentDate = DateTime.Now;
            // The stored date is converted to local time so it can be compared with DateTime.Now.
            // For example, a date 0.5 s old gives 0.5, so the call does nothing; this skips any
            // call made within a second of the recorded sync.
            var timeSinceCurrentUpdate = (currentDate - syncFrom.ToLocalTime()).TotalSeconds;

            if (timeSinceCurrentUpdate >= 1)
            {
                var pois = new List<PointOfInterest>();
                try
                {
                    // Any exception here, including one from the cast, ends the call without
                    // touching the stored date or the repository.
                    pois = (List<PointOfInterest>)await this.serviceClient.GetAllSponsors(syncFrom, true, true, null);
                }
                catch
                {
                    return;
                }

                foreach (var poi in pois)
                {
                    // The numeric status is cast to the enum, and soft-deleted entries are handled
                    // the same way as inactive ones.
                    if ((PointOfInterestStatus)poi.POIStatus == PointOfInterestStatus.Active && !poi.IsSoftDeleted)
                    {
                        await this.pointOfInterestRepository.Upsert(poi, setLastModifiedDate: true);
                    }
                    else
                    {
                        // The delete runs only when a local copy exists, so inactive entries that
                        // were never stored are skipped.
                        var isPOIFavorites = await this.pointOfInterestRepository.Get(poi.GuidKey);

                        if (isPOIFavorites != null)
                        {
                            await this.pointOfInterestRepository.Delete(poi.GuidKey, setLastModifiedDate: false);
                        }
                    }
                }

                // currentDate was taken before the download, so changes made on the server while
                // it ran fall inside the next window rather than being skipped.
                this.configService.ApplyChanges(c => c.PointOfInterestLastUpdatedDate = currentDate);
            }
        }
    }
}
