/*
 * Sends requests to the search API, whose base address is read from AppConfig on each use. The
 * experience lookup is a GET built as a query string. Suggest, retrieve and full search are POSTs
 * of a payload with the search key header, each cancelled after 45 seconds. Non-success statuses
 * throw from EnsureSuccessStatusCode; an empty body gives null for the GET and an empty
 * SearchResponse for the POSTs.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Globalization;
using Xamarin.Essentials;
using System.Threading;
using DalleVik.Portable.Models.DTOs.Search;
using DalleVik.Portable.Models.Search;
using DalleVik.Portable.Models;
using SearchResultModel = DalleVik.Portable.Models.Search.SearchResponse;

namespace DalleVik.Portable.Services
{
    public class SearchServiceClient : ServiceClientBase, ISearchServiceClient
    {
        private const string SearchBaseUrl = "search";
        private const string SearchRetrieve = "retrieve";
        private const string SearchSuggest = "suggest";
        private const string SearchKeyName = "ext-search-key";
        private readonly IFeatureService featureService;

        protected override bool AllowAsAnonymous => true;
        /// <summary>
        /// A new Uri is built from AppConfig.SearchApiBaseUrl every time BaseUri is read.
        /// </summary>
        protected override Uri BaseUri => SetBaseUri();

        public SearchServiceClient(HttpClient httpClient,
                                   IAuthStateService authService,
                                   IFeatureService featureService) : base(httpClient, authService)
        {
            this.featureService = featureService;
        }

        /// <summary>
        /// Queries the experience endpoint by name, optionally near a point. The query is
        /// URL-escaped with null treated as empty, and coordinates use the invariant culture so
        /// decimals always use a dot: "Lake Trail" at 45.5, -93.2 becomes
        /// experience?name=Lake%20Trail&amp;latitude=45.5&amp;longitude=-93.2.
        /// </summary>
        public async Task<IEnumerable<SearchResultDto>> GetSearchResultsFromServices(string query, ILatLon coordinates = null, CancellationTokenSource tokenSource = null)
        {
            var url = "experience?name={0}";
            query = Uri.EscapeDataString(query ?? string.Empty);

            if (coordinates != null)
            {
                url += "&latitude={1}&longitude={2}";
                url = string.Format(CultureInfo.InvariantCulture, url, query, coordinates.Latitude, coordinates.Longitude);
            }
            else
            {
                url = string.Format(CultureInfo.InvariantCulture, url, query);
            }

            // IND and SLG builds also add includeRideAreas=false.
            if (AppConfig.AppSku == AppSku.IND || AppConfig.AppSku == AppSku.SLG)
            {
                url += "&includeRideAreas=false";
            }

            using (var response = await MakeGetRequest(url, tokenSource))
            {
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    return await response.DeserializeResponse<SearchResultDto[]>();
                }
                // A success without content gives null, not an empty array.
                return null;
            }
        }

        public async Task<SearchResultModel> GetSearchSuggestItems(SearchSuggestDto searchOptions, bool isUserAuthenticated, CancellationTokenSource tokenSource = null)
        {
            string url = SearchBaseUrl + "/" + SearchSuggest;
            var searchSuggestedResponse = new SearchResultModel();

            var request = await CreateHttpRequestMessage(url, searchOptions, isUserAuthenticated);

            // Timeout if request is longer than 45 seconds
            var source = tokenSource != null ? CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token, new CancellationTokenSource(45 * 1000).Token) : new CancellationTokenSource(45 * 1000);
            // The 45 second timer and any caller token are linked, so either one cancels the send;
            // a caller token already cancelled makes this throw OperationCanceledException before
            // any request goes out.
            source.Token.ThrowIfCancellationRequested();
            // ConfigureAwait(false) lets the code after this await resume off the caller's
            // synchronization context.
            using (var response = await HttpClient.SendAsync(request, source.Token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var searchSuggestResponse = await response.DeserializeResponse<SearchResponseDto>();
                    if (searchSuggestResponse != null)
                    {
                        searchSuggestedResponse = searchSuggestResponse.ConvertToModel();
                    }
                }
            }

            // The reply starts as an empty model and is replaced only when the body deserializes
            // to a non-null DTO, so this method never returns null.
            return searchSuggestedResponse;
        }

        public async Task<SearchResultModel> GetSearchRetrieveItem(SearchRetriveDto searchOptions, bool isUserAuthenticated, CancellationTokenSource tokenSource = null)
        {
            var searchResponse = new SearchResultModel();

            string url = SearchBaseUrl + "/" + SearchRetrieve;
            var request = await CreateHttpRequestMessage(url, searchOptions, isUserAuthenticated);

            // Timeout if request is longer than 45 seconds
            var source = tokenSource != null ? CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token, new CancellationTokenSource(45 * 1000).Token) : new CancellationTokenSource(45 * 1000);
            source.Token.ThrowIfCancellationRequested();
            using (var response = await HttpClient.SendAsync(request, source.Token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var searchRetrieveResponse = await response.DeserializeResponse<SearchResponseDto>();
                    if (searchRetrieveResponse != null)
                    {
                        searchResponse = searchRetrieveResponse.ConvertToModel();
                    }
                }
            }

            return searchResponse;
        }

        /// <summary>
        /// searchOptions is typed object so either a SearchDto or a SearchOptionsDto can be posted,
        /// both to the bare search path.
        /// </summary>
        public async Task<SearchResultModel> GetSearchResultItems(object searchOptions, bool isUserAuthenticated, CancellationTokenSource tokenSource = null)
        {
            SearchResultModel searchResultResponse = new SearchResultModel();

            var request = await CreateHttpRequestMessage(SearchBaseUrl, searchOptions, isUserAuthenticated);

            // Timeout if request is longer than 45 seconds
            var source = tokenSource != null ? CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token, new CancellationTokenSource(45 * 1000).Token) : new CancellationTokenSource(45 * 1000);
            source.Token.ThrowIfCancellationRequested();
            using (var response = await HttpClient.SendAsync(request, source.Token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var searchResultData = await response.DeserializeResponse<SearchResponseDto>();
                    if (searchResultData != null)
                    {
                        searchResultResponse = searchResultData.ConvertToModel();
                    }
                }
            }
            return searchResultResponse;
        }

        /// <summary>
        /// Signed-in callers get a request that does not allow anonymous access and signed-out
        /// callers one that does; every request carries AppConfig.SearchApiKey in the
        /// ext-search-key header.
        /// </summary>
        private async Task<HttpRequestMessage> CreateHttpRequestMessage(string url, object payload, bool isUserAuthenticated)
        {
            var allowAnynames = isUserAuthenticated ? false : true;
            HttpRequestMessage request = await CreateHttpRequestMessage(HttpMethod.Post, url, allowAnynames, payload);
            request.Headers.Add(SearchKeyName, AppConfig.SearchApiKey);
            return request;
        }

        private Uri SetBaseUri()
        {
            return new Uri(AppConfig.SearchApiBaseUrl);
        }
    }
}
