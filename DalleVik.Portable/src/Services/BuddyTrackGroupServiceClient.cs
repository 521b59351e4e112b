/*
 * Wraps the V2 service's rider group endpoints: listing groups within a search radius, creating a
 * group, and joining or leaving one through a separate membership endpoint. Every call goes
 * through the inherited MakeV2Request with uiEnabled set and passes along the optional token
 * source. Only Get reads the response body; Post, Join and Leave ignore what comes back.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Storage;
using System.Net;
using Splat;

namespace DalleVik.Portable.Services
{
    public class BuddyTrackGroupServiceClient : ServiceClientBase, IBuddyTrackGroupServiceClient, IEnableLogger
    {
        /// <summary>
        /// Base path for every request here; Join and Leave append "_membership" to it, so Leave
        /// targets "rider_group_membership/{groupId}".
        /// </summary>
        private string controllerName = "rider_group";

        public BuddyTrackGroupServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService)
            : base(userRepository, configRepository, loginService)
        { }

        public async Task<IEnumerable<BuddyTrackGroupDto>> Get(int radiusSearchMeters, 
            CancellationTokenSource tokenSource = null)
        {
            var buddyGroupList = new List<BuddyTrackGroupDto>(); 
            // For a radius of 500 this builds "rider_group?radius=500".
            var requestUri = String.Format("{0}?radius={1}", this.controllerName, radiusSearchMeters);
            var response = await this.MakeV2Request(requestUri, 
                HttpMethod.Get, tokenSource, uiEnabled: true).ConfigureAwait(false);
            // A 204 reply carries no body, so the empty list is returned instead of deserializing.
            if (response.StatusCode.Equals(HttpStatusCode.NoContent))
                return buddyGroupList;
            var results = await response.DeserializeResponse<List<BuddyTrackGroupDto>>().ConfigureAwait(false);
            // A null deserialization result also falls back to the empty list, so this method
            // never returns null.
            if (results != null)
                return results;
            else
                return buddyGroupList;
        }

        public async Task Post(BuddyTrackGroupDto buddyTrackGroup, 
            CancellationTokenSource tokenSource = null)
        {
            await this.MakeV2Request(this.controllerName, HttpMethod.Post, tokenSource, buddyTrackGroup, uiEnabled: true).ConfigureAwait(false);
        }

        public async Task Join(Guid groupId, 
            string password = null,
            CancellationTokenSource tokenSource = null)
        {
            // The password may remain null and is sent in the membership body alongside the group
            // id.
            var buddyGroupMembership = new BuddyTrackMembershipDto() { RiderGroupId = groupId, Password = password };
            await this.MakeV2Request(String.Concat(this.controllerName, "_membership"), 
                HttpMethod.Post, tokenSource, buddyGroupMembership, uiEnabled: true).ConfigureAwait(false);
        }

        public async Task Leave(Guid groupId, 
            CancellationTokenSource tokenSource = null)
        {
             // The group id goes in the path because this DELETE request sends no body.
             await this.MakeV2Request(String.Concat(this.controllerName, "_membership/", groupId.ToString()), 
                HttpMethod.Delete, tokenSource, uiEnabled: true).ConfigureAwait(false);
        }
    }
}
