using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Dealer lookups, including nearby searches centred on a coordinate or on the cached current
    /// location.
    /// </summary>
    public interface IDealerService
    {
        /// <summary>
        /// Used for injected usage by Mobile in unit-testing
        /// </summary>
        Position CurrentLocation { get; set; }

        /// <summary>
        /// Gets all available dealers
        /// Used for injected usage by Mobile in unit-testing
        /// </summary>
        IEnumerable<Dealer> AllDealers { get; }

        /// <summary>
        /// Returns both preferred dealers and nearby dealers
        /// Used for injected usage by Mobile in unit-testing
        /// </summary>
        Task<(IEnumerable<Dealer> preferredDealers, IEnumerable<Dealer> nearbyDealers)> GetPreferredAndNearbyDealers(ILatLon location = null, int nearbyDealerCount = 10, VehicleClassCode? productLineCode = null);

        /// <summary>
        /// Returns the dealer for the guid provided
        /// </summary>
        /// <returns>The dealer.</returns>
        /// <param name="dealerId">Dealer identifier.</param>
        Task<Dealer> GetDealer(string dealerId);

        /// <summary>
        /// Returns a dealer for each guid provided
        /// </summary>
        /// <returns>The dealer.</returns>
        /// <param name="dealerIds">Dealer identifiers.</param>
        Task<IEnumerable<Dealer>> GetDealers(IEnumerable<string> dealerIds);

        /// <summary>
        /// Returns the nearest dealers that are close to the provided coordinate.
        /// </summary>
        /// <param name="location">The coordinate from which to query nearby dealers.  If null, the cached current location is retrieved via <c>CurrentLocation</c></param>
        /// <param name="count">Count.</param>
        Task<IEnumerable<Dealer>> GetNearbyDealers(ILatLon location = null, int count = 10, VehicleClassCode? productLineCode = null);

        /// <summary>
        /// Gets the preferred dealer.  First checks to see if one is specified in settings, then the available dealers to see if one is preferred
        /// </summary>
        /// <returns>The preferred dealer.</returns>
        Task<Dealer> GetPreferredDealer(ILatLon location = null);

        /// <summary>
        /// Returns the preferred dealers to the device's location.  If the location has not been cached, you can provide it as a parameter
        /// </summary>
        Task<IEnumerable<Dealer>> GetPreferredDealers(ILatLon location = null);

        /// <summary>
        /// Used for injected usage by Mobile in unit-testing
        /// </summary>
        Task<bool> IsCurrentLocationSet(bool shouldShowErrorDialogs = true);
    }
}
