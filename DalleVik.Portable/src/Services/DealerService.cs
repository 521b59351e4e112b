using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Acr.UserDialogs;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// DealerService helps to manage dealer data.
    /// </summary>
    public class DealerService : IDealerService, IEnableLogger
    {
        private readonly ILocationService locationService;
        private readonly IDealerRepository dealerRepository;
        private readonly IUserDialogs dialogService;
        private readonly IRiderProfileServiceClient riderProfileServiceClient;

        /// <summary>
        /// Constructor for dealer service
        /// </summary>
        /// <param name="dealerRepository">The dealer repository.</param>
        /// <param name="dialogService">The dialog service.</param>
        public DealerService(IDealerRepository dealerRepository, IUserDialogs dialogService, ILocationService locationService, IRiderProfileServiceClient riderProfileServiceClient)
        {
            this.dealerRepository = dealerRepository;
            this.dialogService = dialogService;
            this.locationService = locationService;
            this.riderProfileServiceClient = riderProfileServiceClient;
        }

        /// <summary>
        /// Gets the current location.
        /// </summary>
        /// <value>
        /// The current location.
        /// </value>
        public Position CurrentLocation { get; set; }

        /// <summary>
        /// Gets all dealers.
        /// </summary>
        public IEnumerable<Dealer> AllDealers => dealerRepository.ReturnSkuDealers(dealerRepository.AllDealers);

        /// <summary>
        /// Returns a tuple containing preferred and nearby dealers
        /// </summary>
        /// <param name="location">location to search from (default to current device location</param>
        /// <param name="nearbyDealerCount">the number of nearby dealer to return</param>
        /// <param name="productLineCode">Vehicle Class Code for the dealer to filter against</param>

        public async Task<(IEnumerable<Dealer> preferredDealers, IEnumerable<Dealer> nearbyDealers)> GetPreferredAndNearbyDealers(
            ILatLon location = null, int nearbyDealerCount = 10, VehicleClassCode? productLineCode = null)
        {
            // The rider profile is fetched on every call. With no profile or no preferred ids, an
            // empty id list is passed on, so nearby dealers are still looked up.
            var riderProfile = await riderProfileServiceClient.GetRiderProfile();
            var preferredDealerIds = new List<string>();

            if (riderProfile != null && !riderProfile.PreferredDealerIds.IsNullOrEmpty())
            {
                preferredDealerIds = riderProfile.PreferredDealerIds.ToList();
            }

            return await dealerRepository.GetPreferredAndNearbyDealers(preferredDealerIds, location,
                nearbyDealerCount, productLineCode);
        }



        /// <summary>
        /// Given an id returns a dealer
        /// </summary>
        public async Task<Dealer> GetDealer(string dealerId)
        {
            return await dealerRepository.GetById(dealerId);
        }

        /// <summary>
        ///  Given a list of ids, returns dealers
        /// </summary>
        public async Task<IEnumerable<Dealer>> GetDealers(IEnumerable<string> dealerIds)
        {
            return await dealerRepository.GetByIds(dealerIds);
        }

        /// <summary>
        /// Returns dealers closest to location or current location if none is provided
        /// </summary>
        public async Task<IEnumerable<Dealer>> GetNearbyDealers(ILatLon location = null, int count = 10, VehicleClassCode? productLineCode = null)
        {
            // A null location means searching from the device's own location.
            if (location == null)
            {
                return await dealerRepository.GetNearestToMe(count, productLineCode);
            }

            return await dealerRepository.GetNearestToLocation(location, count, productLineCode);
        }

        /// <summary>
        /// Returns the closest preferred dealer or current location if none is provided
        /// </summary>
        public async Task<Dealer> GetPreferredDealer(ILatLon location = null)
        {
            // GetPreferredDealers orders nearest first, so the first entry is the closest. It is
            // null when the rider has no preferred dealers.
            var results = (await GetPreferredDealers(location)).ToList();

            return results.IsNullOrEmpty()
                ? null
                : results[0];
        }

        /// <summary>
        /// Returns the preferred dealers ordered by distance to the location or current location if none is provided
        /// </summary>
        public async Task<IEnumerable<Dealer>> GetPreferredDealers(ILatLon location = null)
        {
            var riderProfile = await riderProfileServiceClient.GetRiderProfile();

            // No dealer lookup happens when there is no profile or no preferred ids.
            if (riderProfile == null || riderProfile.PreferredDealerIds.IsNullOrEmpty())
            {
                return new List<Dealer>();
            }

            var results = await GetDealers(riderProfile.PreferredDealerIds);

            if (location == null)
            {
                var distanceConverter = new DistanceToUserConverter(locationService);
                // OrderBy is deferred, so distances to the device are computed when the caller
                // enumerates, not here. The cast unboxes, so the converter must return a boxed
                // double or enumeration throws.
                results = results.OrderBy(d => (double)distanceConverter.Convert(d.GeoCoordinate,
                    typeof(double), null, CultureInfo.InvariantCulture));
            }
            else
            {
                // Sorted by distance in metres from the given location.
                results = results.OrderBy(d => d.GeoCoordinate.DistanceTo(location).Meters);
            }

            return results;
        }

        /// <summary>
        /// Determines if the current device location is set and valid by checking the following:
        /// - Makes sure location services are turned on
        /// - Gets the current location of the user's device
        /// </summary>
        public async Task<bool> IsCurrentLocationSet(bool shouldShowErrorDialogs = true)
        {
            await Task.Delay(0);

            //Check to see if location services are enabled
            if (!this.locationService.IsLocationServiceEnabled())
            {
                // With dialogs turned off the method still returns false, just without telling the
                // user.
                if (shouldShowErrorDialogs)
                    await this.dialogService.ShowAndLogErrorMessage(StringResources.LocationServicesDisabledMessage, this);
                return false;
            }

            //Check to see if there is a valid current location detected from the device
            if (!this.locationService.HasValidCurrentLocation())
            {
                if (shouldShowErrorDialogs)
                    await this.dialogService.ShowAndLogErrorMessage(StringResources.LocationNotFoundMessage, this);
                return false;
            }

            // CurrentLocation only changes when both checks pass. A failed check leaves the
            // earlier value in place.
            var currentLocation = locationService.GetCurrentLocation();

            //Sets the current locaiton internally for this service to use
            CurrentLocation = new Position()
            {
                Latitude = currentLocation.Latitude,
                Longitude = currentLocation.Longitude
            };

            return true;
        }
    }
}
