/*
 * Declares search calls: one returns result DTOs for a query near optional coordinates, and three
 * return a SearchResponse for suggest, retrieve or result options given whether the user is
 * authenticated. The result-items call takes its options typed as object. Each accepts an optional
 * cancellation token source.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.Search;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable
{
    public interface ISearchServiceClient
    {
        Task<IEnumerable<SearchResultDto>> GetSearchResultsFromServices(string query, ILatLon coordinates = null, CancellationTokenSource tokenSource = null);
        Task<SearchResponse> GetSearchSuggestItems(SearchSuggestDto searchOptions, bool isUserAuthenticated, CancellationTokenSource tokenSource = null);
        Task<SearchResponse> GetSearchRetrieveItem(SearchRetriveDto searchOptions, bool isUserAuthenticated, CancellationTokenSource tokenSource = null);
        Task<SearchResponse> GetSearchResultItems(object searchOptions, bool isUserAuthenticated, CancellationTokenSource tokenSource = null);
    }
}
