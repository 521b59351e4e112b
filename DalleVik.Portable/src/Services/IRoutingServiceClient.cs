/*
 * Requests routes for pairs of ILatLon segment endpoints with a vehicle type and trail types,
 * returning a sequence of RoutingResult.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2.PlannedRides;

namespace DalleVik.Portable.Services
{
    public interface IRoutingServiceClient
    {
        /// <summary>
        /// The three int? tuning values, userTrackedRides and the token source all default to null,
        /// and tracked rides are passed as JObject instances.
        /// </summary>
        Task<IEnumerable<RoutingResult>> GetRoute(
            IEnumerable<Tuple<ILatLon, ILatLon>> lineSegmentPoints,
            string vehicleType,
            IEnumerable<string> trailTypes,
            int? acceptableDistanceOffTrail = null,
            int? snapToTrailDistance = null,
            int? routeGenerationTimeout = null,
            IEnumerable<JObject> userTrackedRides = null,
            CancellationTokenSource tokenSource = null);
    }
}
