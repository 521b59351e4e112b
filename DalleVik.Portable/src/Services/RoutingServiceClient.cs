/*
 * Asks the routing API for a route through the given segment endpoints and options, and turns the
 * response into planned-ride route segments. Cancellation is checked before the request, after the
 * response arrives, and again after parsing. A non-success HTTP status throws. A response with no
 * content, or one that deserializes to null, gives a null result rather than an empty list.
 */
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Models.V2.PlannedRides;
using DalleVik.Portable.Models.DTOs.RoutingApi.Routing;
using Splat;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public class RoutingServiceClient : ServiceClientBase, IEnableLogger, IRoutingServiceClient
    {
        /// <summary>
        /// Path passed to MakePostRequest along with the request body.
        /// </summary>
        private const string ControllerName = "api/v1/routing/route";

        /// <summary>
        /// Creates a new Uri from AppConfig on each access.
        /// </summary>
        protected override System.Uri BaseUri => new System.Uri(AppConfig.RoutingApiBaseUrl);

        public RoutingServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        public async Task<IEnumerable<RoutingResult>> GetRoute(
            IEnumerable<System.Tuple<ILatLon, ILatLon>> lineSegmentPoints,
            string vehiclePerformanceProfile,
            IEnumerable<string> trailTypes,
            int? acceptableDistanceOffTrail = null,
            int? snapToTrailDistance = null,
            int? routeGenerationTimeout = null,
            IEnumerable<JObject> userTrackedRides = null,
            CancellationTokenSource tokenSource = null)
        {
            // A source that was already cancelled throws before any request is built.
            if (tokenSource != null)
            {
                tokenSource.Token.ThrowIfCancellationRequested();
            }

            List<RoutingResult> route = null;

            var request = new RoutingRequestDto()
            {
                Segments = lineSegmentPoints.Select(a =>
                    new RoutingRequestSegmentDto()
                    {
                        StartLatitude = a.Item1.Latitude,
                        StartLongitude = a.Item1.Longitude,
                        EndLatitude = a.Item2.Latitude,
                        EndLongitude = a.Item2.Longitude
                    }),
                VehiclePerformanceProfile = vehiclePerformanceProfile,
                TrailTypes = trailTypes,
                AcceptableDistanceOffTrail = acceptableDistanceOffTrail,
                SnapToTrailDistance = snapToTrailDistance,
                RouteGenerationTimeout = routeGenerationTimeout,
                UserTracks = (userTrackedRides?.Any()).GetValueOrDefault(false) ? userTrackedRides : null
            };

            // The using block disposes the response on every exit, including the cancellation and
            // status-code throws.
            using (var response = await MakePostRequest(ControllerName, request, tokenSource))
            {
                if (tokenSource != null)
                {
                    // Cancellation requested while the post was in flight throws
                    // TaskCanceledException instead of parsing the body.
                    if (tokenSource.IsCancellationRequested)
                    {
                        throw new System.Threading.Tasks.TaskCanceledException();
                    }
                }

                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var result = await response.DeserializeResponse<RoutingResponseDto>();

                    if (result != null)
                    {
                        route = new List<RoutingResult>();

                        // Each entry in Results becomes one RoutingResult, and each of its
                        // features becomes one segment.
                        foreach (var features in result.Results)
                        {
                            var routingResult = new RoutingResult();
                            foreach (var feature in features.Features)
                            {
                                // Coordinates are read as [longitude, latitude] pairs, the GeoJSON
                                // order. Index 1 is passed first as latitude, so [-111.5, 40.2]
                                // becomes latitude 40.2 and longitude -111.5.
                                var segmentCoordinates = feature.Geometry.Coordinates.Select(a => new GeoCoordinate(a[1], a[0])).ToList();

                                PlannedRideFeature routeSegment =  PlannedRideFeatureCollection.CreateRouteSegmentFeature(
                                    segmentCoordinates,
                                    segmentType: feature.Properties.SegmentType,
                                    lengthInMeters: feature.Properties.Distance,
                                    durationInSeconds: feature.Properties.Duration,
                                    minElevation: feature.Properties.MinElevation,
                                    maxElevation: feature.Properties.MaxElevation);
                                    
                                routingResult.Routes.Add(routeSegment);
                            }

                            route.Add(routingResult);
                        }
                    }
                }

                // Cancellation during parsing still discards the finished route.
                if (tokenSource != null)
                {
                    if (tokenSource.IsCancellationRequested)
                    {
                        throw new System.Threading.Tasks.TaskCanceledException();
                    }
                }

                return route;
            }
        }
    }
}
