/*
 * HTTP client for planned rides on the v2/planned-rides endpoint. It converts responses into
 * PlannedRide models through PlannedRideDto, and serves as the synchronizer's remote side through
 * GetModel, GetModels, StoreModel and DeleteModel. Ride positions can live in a separate file, so
 * the repository is asked for the ride's feature collection before an upload. Non-success status
 * codes surface from EnsureSuccessStatusCode, except on delete, where a missing ride counts as
 * done.
 */
namespace DalleVik.Portable.Services.V2
{
    using DalleVik.Portable.Synchronizer2;
    using Exceptions;
    using Extensions;
    using Models.V2;
    using Storage.V2;

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    public class PlannedRideServiceClient : ServiceClientBase, IPlannedRideServiceClient
    {
        /// <summary>
        /// Used only to load feature collections from a ride's positions file.
        /// </summary>
        private IPlannedRideRepository plannedRideRepository;
        private readonly string controllerName = "v2/planned-rides";

        public PlannedRideServiceClient(IPlannedRideRepository plannedRideRepository, HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
            this.plannedRideRepository = plannedRideRepository;
        }

        public SyncType SyncType => SyncType.CVC;

        /// <summary>
        /// Null throws ArgumentNullException. Gone and NotFound are treated as already deleted and
        /// NoContent as success; any other non-success status throws.
        /// </summary>
        public async Task Delete(PlannedRide plannedRide, CancellationTokenSource tokenSource = null)
        {
            if (plannedRide == null)
            {
                throw new ArgumentNullException();
            }

            using (var httpResponse = await MakeDeleteRequest(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", controllerName, plannedRide.Guid), tokenSource))
            {
                if (httpResponse.StatusCode == HttpStatusCode.Gone
                    || httpResponse.StatusCode == HttpStatusCode.NotFound
                    || httpResponse.StatusCode == HttpStatusCode.NoContent)
                {
                    return;
                }

                httpResponse.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Never returns null. An empty body or a null DTO yields a fresh empty PlannedRide, so
        /// callers cannot spot "nothing found" by a null check.
        /// </summary>
        public async Task<PlannedRide> Get(Guid id, CancellationTokenSource tokenSource = null)
        {
            var plannedRide = new PlannedRide();

            using (var httpResponse = await MakeGetRequest(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", controllerName, id), tokenSource))
            {
                httpResponse.EnsureSuccessStatusCode();

                if (HasContent(httpResponse))
                {
                    var dto = await httpResponse.DeserializeResponse<PlannedRideDto>();
                    if (dto != null)
                    {
                        plannedRide = dto.ToPlannedRide();
                    }
                }
            }

            return plannedRide ?? new PlannedRide();
        }

        /// <summary>
        /// The query is built from receivedAfter and includeDeleted. An empty body or an empty DTO
        /// list gives an empty list, never null.
        /// </summary>
        public async Task<IEnumerable<PlannedRide>> GetWithPositions(DateTime? receivedAfter = null, bool includeDeleted = true, CancellationTokenSource tokenSource = null)
        {
            List<PlannedRide> listWithPositions = new List<PlannedRide>();
            var dtos = new List<PlannedRideDto>();
            var query = CreateQueryString(receivedAfter, includeDeleted);

            using (var httpResponse = await MakeGetRequest(controllerName, tokenSource, query))
            {
                httpResponse.EnsureSuccessStatusCode();
                if (HasContent(httpResponse))
                {
                    dtos = await httpResponse.DeserializeResponse<List<PlannedRideDto>>();
                    if (!Is.NullOrEmpty(dtos))
                    {
                        listWithPositions = dtos.Select(dto => dto.ToPlannedRide()).ToList();
                    }
                }
            }
            return Is.NullOrEmpty(listWithPositions) ? new List<PlannedRide>() : listWithPositions;
        }

        /// <summary>
        /// Features are loaded only when PositionsFile is set. Without one, the coordinates come
        /// from an empty collection, and IsValidSet alone decides whether that passes or
        /// RideTooShortException is thrown. The loaded features serve only this check; the DTO is
        /// built from the ride as passed.
        /// </summary>
        public async Task Post(PlannedRide plannedRide, CancellationTokenSource tokenSource = null)
        {
            if(plannedRide == null)
            {
                throw new ArgumentNullException();
            }
            
            var collectionWithPositions = new PlannedRideFeatureCollection();
            if (!string.IsNullOrWhiteSpace(plannedRide.PositionsFile))
            {
                collectionWithPositions = await plannedRideRepository.GetPlannedRideFeatures(plannedRide);
            }
            // Each route segment's geometry is cast to PlannedRideLineStringGeometry, so any other
            // geometry type throws InvalidCastException here.
            var coordinates = collectionWithPositions.RouteSegmentsOrPlannedTrackWithGeometry.SelectMany(a => ((PlannedRideLineStringGeometry)a.Geometry).Coordinates).Cast<Models.ILatLon>();
            if (!coordinates.IsValidSet())
            {
                throw new RideTooShortException();
            }

            var dto = new PlannedRideDto(plannedRide);

            using (var httpResponse = await MakePostRequest(controllerName, dto, tokenSource))
            {
                httpResponse.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// When the ride has no features in memory but has a positions file, the loaded features
        /// are assigned onto the passed ride itself, which changes the caller's object. No length
        /// check runs here, unlike Post.
        /// </summary>
        public async Task Put(PlannedRide plannedRide, CancellationTokenSource tokenSource = null)
        {
            if (plannedRide == null)
            {
                throw new ArgumentNullException();
            }
            PlannedRideDto plannedRideDto;

            if (plannedRide.FeatureCollection == null || plannedRide.FeatureCollection.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(plannedRide.PositionsFile))
                {
                    var featuresWithPositions = await plannedRideRepository.GetPlannedRideFeatures(plannedRide);
                    plannedRide.FeatureCollection = featuresWithPositions;
                }
            }
            plannedRideDto = new PlannedRideDto(plannedRide);

            using (var httpResponse = await MakePutRequest(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", controllerName, plannedRide.Guid), plannedRideDto, tokenSource))
            {
                httpResponse.EnsureSuccessStatusCode();
            }
        }

        #region ISynchronizable
        /// <summary>
        /// summaryDataOnly is ignored, and the full ride is always fetched.
        /// </summary>
        public async Task<PlannedRide> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await Get(id);
        }

        /// <summary>
        /// includeDeleted stays at its default of true, so deleted rides are also returned to the
        /// synchronizer.
        /// </summary>
        public async Task<IEnumerable<PlannedRide>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            return await GetWithPositions(receivedAfter: receivedAfter);
        }

        /// <summary>
        /// Always sends a PUT, even for a new ride. After it succeeds, a ride not yet marked as
        /// existing on the server receives a new random ClientGuidKey.
        /// </summary>
        public async Task StoreModel(PlannedRide model)
        {
            await Put(model);
            if (!model.ExistsOnServer)
            {
                model.ClientGuidKey = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Inherits Delete's rules, so a ride already gone from the server counts as deleted.
        /// </summary>
        public async Task DeleteModel(PlannedRide model)
        {
            await Delete(model);
        }
        #endregion
    }
}
