/*
 * Wraps the V2 service's rider endpoint for the current user: fetching the rider record together
 * with buddies within a search radius, updating it with PUT, and deleting it. All calls go through
 * the inherited MakeV2Request with uiEnabled set and the optional token source. Get and Put both
 * turn a 204 No Content reply into null and otherwise deserialize a BuddyTrackRiderDto, so callers
 * must handle null.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Storage;
using System.Net;
using Splat;

namespace DalleVik.Portable.Services
{
    public class BuddyTrackRiderServiceClient : ServiceClientBase, IBuddyTrackRiderServiceClient, IEnableLogger
    {
        private string controllerName = "rider";

        public BuddyTrackRiderServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService)
            : base(userRepository, configRepository, loginService)
        {
        }

        public async Task<BuddyTrackRiderDto> Get(int radiusSearchMeters, 
            CancellationTokenSource tokenSource = null)
        {
            this.Log().Debug("Getting all user buddies from V2 services...");
            // For a radius of 1000 this builds "rider?radius=1000".
            var requestUri = String.Format("{0}?radius={1}", this.controllerName, radiusSearchMeters);

            var response = await this.MakeV2Request(requestUri,
                    HttpMethod.Get, tokenSource, uiEnabled: true).ConfigureAwait(false);
            // Unlike the group client, which returns an empty list, this returns null when there
            // is no content.
            if (response.StatusCode.Equals(HttpStatusCode.NoContent))
                return null;
            return await response.DeserializeResponse<BuddyTrackRiderDto>().ConfigureAwait(false);
        }

        public async Task<BuddyTrackRiderDto> Put(BuddyTrackRiderDto rider, 
            int radiusSearchMeters = 0,
            CancellationTokenSource tokenSource = null)
        {
            // The radius is always put in the query, even at its default of 0, which gives
            // "rider?radius=0".
            var requestUri = String.Format("{0}?radius={1}", this.controllerName, radiusSearchMeters);
            var response = await this.MakeV2Request(requestUri,
                HttpMethod.Put, tokenSource, rider, uiEnabled: true).ConfigureAwait(false);
            if (response.StatusCode.Equals(HttpStatusCode.NoContent))
                return null;
            return await response.DeserializeResponse<BuddyTrackRiderDto>().ConfigureAwait(false);
        }

        public async Task Delete(CancellationTokenSource tokenSource = null)
        {
            // Sent to the bare controller path with no query string and no body.
            var response = await this.MakeV2Request(this.controllerName, 
                HttpMethod.Delete, tokenSource, uiEnabled: true).ConfigureAwait(false);
        }
    }
}
