/*
 * Turns event operations into HTTP calls on the "events" resource. Each method builds a relative
 * path and, where needed, a query string, sends it through the base class's request helpers,
 * checks the status and maps EventDto or CollectionContentsDto bodies to app models. The
 * synchronizable-source members only forward to Delete, Get, GetAll and Update, so sync traffic
 * uses the same endpoints. Both public searches build a QueryStringCollection and share one
 * private method that calls events/search. A non-success status throws from
 * EnsureSuccessStatusCode, and an empty body gives null for single items and an empty list for
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services.Events
{
    /// <summary>
    /// A service client for communicating with the 1Source traildata api for events.
    /// </summary>
    public class EventServiceClient : ServiceClientBase, IEventServiceClient, ISynchronizableSource<Event>, IEnableLogger
    {
        private const string ControllerName = "events";
        private const string SearchName = "search";
        private const string ContentsName = "contents";
        private const string CollectionsName = "collections";
        private const string LatitudeQueryKey = "lat";
        private const string LongitudeQueryKey = "lon";
        private const string DistanceQueryKey = "metersRadius";
        private const string SearchQueryKey = "search";
        private const string ResultsLimit = "limit";
        private const string StartDateQueryKey = "startDate";

        /// <summary>
        /// Initializes a new instance of the <see cref="EventServiceClient"/> class.
        /// </summary>
        /// <param name="httpClient">An http client.</param>
        /// <param name="authService">The auth service.</param>
        public EventServiceClient(HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }

        /// <summary>
        /// Fixed at SyncType.CVC, the same value EventService passes to the synchronizer for
        /// events.
        /// </summary>
        public SyncType SyncType => SyncType.CVC;

        /// <summary>
        /// Sends a json request to the server to remove the specified event 
        /// </summary>
        /// <param name="model">The event to remove.</param>
        /// <param name="tokenSource">Token source.</param>
        public async Task Delete(Event model, CancellationTokenSource tokenSource = null)
        {
            // A null model returns without sending any request, so deleting nothing succeeds
            // quietly.
            if (model == null)
            {
                return;
            }
         
            // The path is formatted with the invariant culture as "events/{GuidKey}"; the response
            // is disposed after the status check.
            using (var httpResponse = await MakeDeleteRequest(
                string.Format(CultureInfo.InvariantCulture, "{0}/{1}", ControllerName, model.GuidKey), tokenSource))
            {
                httpResponse.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Gets a specific event.
        /// </summary>
        /// <returns>The models object.</returns>
        /// <param name="id">The identifier.</param>
        /// <param name="tokenSource">Token source.</param>
        public async Task<Event> Get(Guid id, CancellationTokenSource tokenSource = null)
        {
            // The Guid is interpolated into "events/{id}".
            using (var httpResponse =
                await MakeGetRequest($"{ControllerName}/{id}", tokenSource))
            {
                httpResponse.EnsureSuccessStatusCode();

                // An empty body or a null DTO falls through to the final return, so callers get
                // null rather than an exception for a successful but empty response.
                if (HasContent(httpResponse))
                {
                    var dto = await HttpResponseMessageExtensions.DeserializeResponse<EventDto>(httpResponse);
                    if (dto != null)
                    {
                        return dto.ToEvent();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieve a list of events.
        /// </summary>
        /// <returns>A list of events.</returns>
        /// <param name="tokenSource">Token source.</param>
        public async Task<IEnumerable<Event>> GetAll(DateTime? receivedAfter, bool includeDeleted = true, CancellationTokenSource tokenSource = null)
        {
            var events = new List<Event>();
            // CreateQueryString builds the filter from receivedAfter and includeDeleted; GetModels
            // passes only receivedAfter, so sync reads keep includeDeleted at its default of true.
            var queryParams = CreateQueryString(receivedAfter, includeDeleted);
            using (var httpResponse =
                await MakeGetRequest(ControllerName, tokenSource, queryParams))
            {

                httpResponse.EnsureSuccessStatusCode();

                if (HasContent(httpResponse))
                {
                    var dtoList = await HttpResponseMessageExtensions.DeserializeResponse<List<EventDto>>(httpResponse);

                    if (!Is.NullOrEmpty(dtoList))
                    {
                        // now convert back to app model
                        events = dtoList.Select(dto => dto.ToEvent()).ToList();
                    }
                }
            }

            // events starts as an empty list and is replaced only by a converted non-empty list,
            // so the result is never null.
            return Is.NullOrEmpty(events) ? new List<Event>() : events;
        }

        /// <summary>
        /// Updates an event.
        /// </summary>
        /// <param name="model">Event.</param>
        /// <param name="tokenSource">Token source.</param>
        public async Task Update(Event model, CancellationTokenSource tokenSource = null)
        {
            // A null model is ignored rather than rejected; EventService checks for null before it
            // calls Update.
            if (model == null)
            {
                return;
            }

            // The path uses the DTO's Id, so the PUT target comes from the converted model, e.g.
            // "events/{eventDto.Id}".
            var eventDto = new EventDto(model);
            using (var httpResponse = await MakePutRequest(
                $"{ControllerName}/{eventDto.Id}", eventDto, tokenSource))
            {

                // The content-filter check with ContentFilterType.Events runs before the status
                // check, so its handling of the response comes first; swapping the two lines would
                // let a non-success status throw before that check runs.
                await HttpResponseMessageExtensions.EnsureContentNotFiltered(httpResponse, ContentFilterType.Events);

                httpResponse.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Gets a list of public events.
        /// </summary>
        /// <returns>A list of a athletes public visible events.</returns>
        public async Task<IEnumerable<Event>> GetPublicEvents(ILatLon position, double metersRadius, string searchString, int maxResults, CancellationTokenSource tokenSource = null)
        {
            // Numbers use the invariant culture so the decimal separator stays ".", e.g. a
            // latitude of 59.91 is sent as "59.91" on any device locale. startDate is the current
            // sync time in round-trip "O" format.
            var parameters = new QueryStringCollection
            {
                {LatitudeQueryKey, position.Latitude.ToString(CultureInfo.InvariantCulture)},
                {LongitudeQueryKey, position.Longitude.ToString(CultureInfo.InvariantCulture)},
                {DistanceQueryKey, metersRadius.ToString(CultureInfo.InvariantCulture)},
                {ResultsLimit, maxResults.ToString(CultureInfo.InvariantCulture)},
                {StartDateQueryKey, SyncTime.UtcNow.ToString("O", CultureInfo.InvariantCulture)}
            };

            // Null, empty or whitespace-only search text adds no search key, so EventService's
            // default of "" sends only the other parameters.
            if (!string.IsNullOrWhiteSpace(searchString))
            {
                parameters.Add(SearchQueryKey, searchString);
            }

            // Both overloads share the private GetPublicEvents below, which does the request and
            // mapping.
            return await GetPublicEvents(parameters, tokenSource);
        }

        /// <summary>
        /// Gets a list of public events.
        /// </summary>
        /// <returns>A list of a athletes public visible events.</returns>
        public async Task<IEnumerable<Event>> GetPublicEvents(string searchString,
            int maxResults, CancellationTokenSource tokenSource = null)
        {
            // This overload has no position or radius, so the query holds only limit, startDate
            // and an optional search.
            var parameters = new QueryStringCollection
            {
                {ResultsLimit, maxResults.ToString(CultureInfo.InvariantCulture)},
                {StartDateQueryKey, SyncTime.UtcNow.ToString("O", CultureInfo.InvariantCulture)}
            };

            if (!string.IsNullOrWhiteSpace(searchString))
            {
                parameters.Add(SearchQueryKey, searchString);
            }

            return await GetPublicEvents(parameters, tokenSource);
        }

        public async Task<CollectionContents> GetEventContent(bool isPublicEvent, Guid id, CancellationTokenSource tokenSource = null)
        {
            // A public event passes false for allowAsAnonymousOverride; any other event passes
            // null, which leaves the override unset. The path is "events/{id}/contents".
            using (var httpResponse = await MakeGetRequest($"{ControllerName}/{id}/{ContentsName}", tokenSource, null, allowAsAnonymousOverride: isPublicEvent ? false : (bool?)null))
            {
                httpResponse.EnsureSuccessStatusCode();
                if (HasContent(httpResponse))
                {
                    var dto = await HttpResponseMessageExtensions.DeserializeResponse<CollectionContentsDto>(httpResponse);
                    if (dto != null)
                    {
                        return dto.ToCollectionContents();
                    }
                }
            }
            // Reached on an empty body or a null DTO; EventService turns this null into an empty
            // CollectionContents.
            return null;
        }

        public async Task<CollectionContents> GetEventCollectionContent(Guid eventId, Guid collectionId,
            CancellationTokenSource tokenSource = null)
        {
            // This call always passes false for allowAsAnonymousOverride, whatever the event's
            // visibility. The path nests the collection id, e.g.
            // "events/{eventId}/collections/{collectionId}/contents".
            using (var httpResponse =
                await MakeGetRequest($"{ControllerName}/{eventId}/{CollectionsName}/{collectionId}/{ContentsName}", tokenSource, null,
                    allowAsAnonymousOverride: false))
            {
                httpResponse.EnsureSuccessStatusCode();
                if (HasContent(httpResponse))
                {
                    var dto = await HttpResponseMessageExtensions.DeserializeResponse<CollectionContentsDto>(httpResponse);
                    if (dto != null)
                    {
                        return dto.ToCollectionContents();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The ISynchronizableSource members from here down adapt the synchronizer's calls to this
        /// client's own methods and pass no token source.
        /// </summary>
        public async Task DeleteModel(Event model)
        {
            await Delete(model);
        }

        /// <summary>
        /// summaryDataOnly is ignored; a full Get is always made.
        /// </summary>
        public async Task<Event> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await Get(id);
        }

        public async Task<IEnumerable<Event>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // summaryDataOnly is ignored, and receivedAfter is passed through for incremental
            // reads.
            return await GetAll(receivedAfter);
        }

        public async Task StoreModel(Event model)
        {
            // Storing maps to the PUT in Update, which is used for both new and changed events.
            await Update(model);
        }

        private async Task<IEnumerable<Event>> GetPublicEvents(QueryStringCollection parameters,
            CancellationTokenSource tokenSource = null)
        {
            var events = new List<Event>();
            // A null collection returns an empty list without a request; both public overloads
            // always pass a non-null collection.
            if (parameters == null)
            {
                return events;
            }

            // Searches go to "events/search" with allowAsAnonymousOverride set to false.
            using (var httpResponse =
                await MakeGetRequest($"{ControllerName}/{SearchName}", tokenSource, parameters, allowAsAnonymousOverride: false))
            {
                httpResponse.EnsureSuccessStatusCode();
                if (HasContent(httpResponse))
                {
                    var dtoList = await HttpResponseMessageExtensions.DeserializeResponse<List<EventDto>>(httpResponse);

                    if (!Is.NullOrEmpty(dtoList))
                    {
                        // now convert back to app model
                        events = dtoList.Select(dto => dto.ToEvent()).ToList();
                    }
                }
            }

            // As in GetAll, an empty or missing body yields a new empty list, never null.
            return Is.NullOrEmpty(events) ? new List<Event>() : events;
        }
    }
}
