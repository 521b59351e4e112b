/*
 * Calls the v2 waypoint endpoints, with AllowAsAnonymous overridden to true. One method makes a
 * GET for a single waypoint by id. Another POSTs one or more bounding boxes, each with its own
 * modified-after date, and the single-box overload wraps its box into that batch call. Response
 * DTOs are converted to PublicWaypoint models.
 */
namespace DalleVik.Portable
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Dto.V2;
    using DalleVik.Portable.Services;

    public class PublicWaypointsServiceClient : ServiceClientBase, IPublicWaypointsServiceClient
    {
        protected override bool AllowAsAnonymous => true;

        private string waypointsControllerName = "v2/waypoints";

        private string publicWaypointsControllerName = "v2/waypoints/public";

        public PublicWaypointsServiceClient(HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }

        public async Task<PublicWaypoint> GetPublicWaypoint(Guid waypointId, CancellationTokenSource tokenSource = null)
        {
            // Errors here are not caught, so a non-success status throws HttpRequestException to
            // the caller.
            using (var httpResponse = await this.MakeGetRequest($"{this.waypointsControllerName}/{waypointId}", tokenSource: tokenSource))
            {
                httpResponse.EnsureSuccessStatusCode();

                return (await httpResponse.DeserializeResponse<PublicWaypointDto>()).ConvertToPublicWaypoint();
            }
        }

        public async Task<IEnumerable<PublicWaypoint>> GetPublicWaypoints(Bounds box, DateTime modifiedAfter, CancellationTokenSource tokenSource = null)
        {
            return await this.GetPublicWaypoints(new List<Tuple<Bounds, DateTime>> { new Tuple<Bounds, DateTime>(box, modifiedAfter) }, tokenSource);
        }

        public async Task<IEnumerable<PublicWaypoint>> GetPublicWaypoints(
            IEnumerable<Tuple<Bounds, DateTime>> boxes,
            CancellationTokenSource tokenSource = null)
        {
            var dtos = new PublicWaypointsRequestDto();
            // Every request is limited to these two ride types, whatever boxes are sent.
            dtos.RideTypes = new[] { "SNO", "ORV" };

            foreach (var box in boxes)
            {
                // Relies on the request DTO having created its Bounds list already.
                dtos.Bounds.Add(new BoundsDto(box.Item1)
                {
                    ModifiedAfter = box.Item2,
                });
            }

            try
            {
                using (var response = await this.MakePostRequest(this.publicWaypointsControllerName, dtos, tokenSource: tokenSource))
                {
                    response.EnsureSuccessStatusCode();

                    var waypoints = new List<PublicWaypoint>();

                    // A response without content gives an empty list and no deserialization.
                    if (this.HasContent(response))
                    {
                        waypoints = (await response.DeserializeResponse<List<PublicWaypointDto>>())
                            .Select(dto => dto.ConvertToPublicWaypoint()).ToList();
                    }

                    return waypoints;
                }
            }
            catch
            {
                // Any failure, including a non-success status, returns null.
                // PublicWaypointsService turns that null into an empty list.
                return null;
            }
        }
    }
}
