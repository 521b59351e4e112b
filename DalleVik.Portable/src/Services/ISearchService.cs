/*
 * Search contract: free-text Search near an optional coordinate, suggestion and result queries
 * filtered by types, dealer lines and vehicle classes, and retrieval of one result by session,
 * type and id. RetrieveModelBySearchType turns a SearchResult into a ModelBase.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface ISearchService
    {
        Task<IEnumerable<SearchResult>> Search(string query, ILatLon coordinate = null);
        Task<List<string>> GetSearchFilterTypes(bool isRidePlanningMode);
        List<string> GetVehicleClasses();
        List<string> GetDealerProductLines();
        Task<List<SearchGroup>> GetSearchSuggestionItems();
        Task<SearchResult> SearchRetrieve(string sessionId, string type, string id, bool isUserAuthenticated);
        Task<IEnumerable<SearchResult>> SearchSuggest(string searchText, List<string> types, bool isUserAuthenticated, int limit = 0, List<string> dealerLines = null, List<string> vehicleClasses = null, bool includeNearby = false, ILatLon proximity = null);
        /// <summary>
        /// Takes the same filters as SearchSuggest plus the maxLoc and minLoc points; limit
        /// defaults to 0 and the lists default to null.
        /// </summary>
        Task<IEnumerable<SearchResult>> SearchResults(string searchText, List<string> types, bool isUserAuthenticated, int limit = 0, List<string> dealerLines = null, List<string> vehicleClasses = null, bool includeNearby = false, ILatLon proximity = null, ILatLon maxLoc = null, ILatLon minLoc = null);
        Task<ModelBase> RetrieveModelBySearchType(SearchResult searchResult, bool isUserAuthenticated);
    }
}
