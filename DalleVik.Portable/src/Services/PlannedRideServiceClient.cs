/*
 * Talks to the remote geofeatures/planned-ride endpoint over HTTP for planned rides, converting
 * between PlannedRide and PlannedRideDto. The ISynchronizableSource members map the synchronizer's
 * calls onto these requests: GetModels fetches the list with GetWithPositions, StoreModel uses Put
 * and DeleteModel uses Delete. The repository is used to read position logs from a ride's
 * positions file before sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services
{
    public class PlannedRideServiceClient : ServiceClientBase, IEnableLogger, IPlannedRideServiceClient, ISynchronizableSource<PlannedRide>
    {
        PlannedRideRepository plannedRideRepository;
        string controllerName = "geofeatures/planned-ride";

        public PlannedRideServiceClient(
            PlannedRideRepository plannedRideRepository,
            HttpClient httpClient,
            IAuthStateService authService)
            : base(httpClient, authService)
        {
            this.plannedRideRepository = plannedRideRepository;
        }

        #region ISynchronizableSource

        public SyncType SyncType => SyncType.CVC;

        #endregion

        public async Task Delete(PlannedRide plannedRide, CancellationTokenSource tokenSource = null)
        {
            if (plannedRide == null) throw new ArgumentNullException();

            using (var httpResponse = await this.MakeDeleteRequest(
                $"{this.controllerName}/{plannedRide.Guid}", tokenSource))
            {
                // Gone, NotFound and NoContent all count as deleted, so deleting a ride the server
                // no longer has is not an error. Any other non-success status throws from
                // EnsureSuccessStatusCode.
                if (httpResponse.StatusCode == HttpStatusCode.Gone
                    || httpResponse.StatusCode == HttpStatusCode.NotFound
                    || httpResponse.StatusCode == HttpStatusCode.NoContent)
                {
                    return;
                }
                httpResponse.EnsureSuccessStatusCode();
            }
        }

        public async Task<PlannedRide> Get(Guid id, CancellationTokenSource tokenSource = null)
        {
            // Starts as an empty ride, so a response with no body or a null DTO still returns a
            // non-null PlannedRide.
            PlannedRide plannedRide = new PlannedRide();

            using (var httpResponse = await this.MakeGetRequest(
                $"{this.controllerName}/{id}", tokenSource))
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

        public async Task<IEnumerable<PlannedRide>> GetWithPositions(
            DateTime? receivedAfter = null,
            bool includeDeleted = true,
            CancellationTokenSource tokenSource = null)
        {
            List<PlannedRide> listWithPositions = new List<PlannedRide>();
            List<PlannedRideDto> listOfDto = new List<PlannedRideDto>();

            // CreateQueryString sends receivedAfter and includeDeleted as query-string parameters.
            QueryStringCollection queryStrings = CreateQueryString(
                receivedAfter,
                includeDeleted);

            using (var httpResponse = await this.MakeGetRequest(
                this.controllerName,
                tokenSource,
                queryStrings))
            {
                httpResponse.EnsureSuccessStatusCode();

                if (HasContent(httpResponse))
                {
                    listOfDto = await httpResponse.DeserializeResponse<List<PlannedRideDto>>();

                    if(!Is.NullOrEmpty(listOfDto))
                    {
                        listWithPositions =
                            listOfDto
                            .Select(dto => dto.ToPlannedRide())
                            .ToList();
                    }
                }
            }

            // Returns an empty list rather than null when the body was empty, deserialized to
            // nothing or held no rides.
            return Is.NullOrEmpty(listWithPositions) ?
                new List<PlannedRide>() : listWithPositions;
        }

        public async Task Post(PlannedRide plannedRide, CancellationTokenSource tokenSource = null)
        {
            if (plannedRide == null) throw new ArgumentNullException();

            List<PositionDetail> positionList = new List<PositionDetail>();
            // Positions are read from the repository only when the ride names a positions file;
            // otherwise the empty list goes to the check below.
            if (!string.IsNullOrWhiteSpace(plannedRide.PositionsFile))
            {
                positionList = await this.plannedRideRepository.GetPlannedRidePositionLogs(plannedRide);
            }

            // A set that fails IsValidSet stops the upload with RideTooShortException before any
            // request is sent. The loaded list is used for this check and is not assigned to the
            // ride.
            if(!positionList.IsValidSet())
            {
                throw new RideTooShortException();
            }

            PlannedRideDto plannedRideDto = new PlannedRideDto(plannedRide);

            using (var httpResponse = await this.MakePostRequest(controllerName, plannedRideDto, tokenSource))
            {
                httpResponse.EnsureSuccessStatusCode();
            }
        }

        public async Task Put(PlannedRide plannedRide, CancellationTokenSource tokenSource = null)
        {
            if (plannedRide == null) { throw new ArgumentNullException(); }

            List<PositionDetail> positionList = new List<PositionDetail>();
            // Unlike Post, Put fills in missing positions. When the ride has none in memory but
            // has a positions file, the logged positions are converted to GeoCoordinate and stored
            // on the ride that was passed in, so the caller's object is changed.
            if (plannedRide.Positions == null || plannedRide.Positions.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(plannedRide.PositionsFile))
                {
                    positionList = await this.plannedRideRepository.GetPlannedRidePositionLogs(plannedRide);
                    plannedRide.Positions = positionList.ConvertAll(input => new GeoCoordinate(input));
                }
            }

            PlannedRideDto plannedRideDto = new PlannedRideDto(plannedRide);

            using (var httpResponse = await this.MakePutRequest(
                $"{this.controllerName}/{plannedRide.Guid}", plannedRideDto, tokenSource))
            {
                httpResponse.EnsureSuccessStatusCode();
            }
        }

        #region ISynchronizableSource

        /// <summary>
        /// summaryDataOnly is not passed on, so the call is the same as Get(id).
        /// </summary>
        public async Task<PlannedRide> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await this.Get(id);
        }

        public async Task<IEnumerable<PlannedRide>> GetModels(
            bool summaryDataOnly = false,
            DateTime? receivedAfter = null)
        {
            // Only receivedAfter is passed, so GetWithPositions uses its default includeDeleted of
            // true and deleted rides are requested too.
            return await this.GetWithPositions(receivedAfter);
        }

        public async Task StoreModel(PlannedRide model)
        {
            // Sync stores through a PUT on the ride's Guid route rather than through Post, so
            // Post's IsValidSet check on positions is not applied here.
            await this.Put(model);
        }

        public async Task DeleteModel(PlannedRide model)
        {
            await this.Delete(model);
        }

        #endregion
    }
}
