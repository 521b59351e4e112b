/*
 * HTTP client that fetches the user's group summaries from the my-groups route and acts as the
 * pull-only sync source for GroupSummary. Single-item get, store and delete throw
 * NotImplementedException, so only the collection read through GetModels or GetAsync is usable.
 * Request or parsing failures are logged, and an empty list is returned instead of an exception.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Synchronizer2;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.GroupRide
{
    public class GroupSummaryServiceClient : ServiceClientBase, IGroupSummaryServiceClient, ISynchronizableSource<GroupSummary>, IEnableLogger
    {
        private const string BaseGroupRideRoute = "/group-ride";
        private const string GroupRoute = BaseGroupRideRoute + "/my-groups";
        /// <summary>
        /// Matches the CVC sync type that GroupSummaryService requests, which links this source to
        /// that synchronization.
        /// </summary>
        public SyncType SyncType => SyncType.CVC;

        public GroupSummaryServiceClient(HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }

        public async Task<IEnumerable<GroupSummary>> GetAsync(CancellationTokenSource token = null)
        {
            var result = new List<GroupSummary>();

            try
            {
                // The configured seconds become whole minutes for the query, and the int cast
                // truncates: 7200 seconds gives 120, and 90 seconds gives 1.
                var minutesBeforeMembershipTombstones = TimeSpan.FromSeconds(Configuration.DefaultGroupRideMaxInactivePeriodSeconds);
                using (var response = await MakeGetRequest($"{GroupRoute}?minutesSinceActive={(int)minutesBeforeMembershipTombstones.TotalMinutes}", token))
                {
                    // A non-success status throws, which lands in the catch below.
                    response.EnsureSuccessStatusCode();

                    var items = await response.DeserializeResponse<IEnumerable<GroupSummaryDto>>();

                    // A null body adds nothing, leaving the list empty.
                    result.AddRange(items?.Select(x => x.ToModel()) ?? Enumerable.Empty<GroupSummary>());
                }
            }
            catch (Exception e)
            {
                // The exception is logged as a warning and not rethrown, so a failed request
                // returns an empty list.
                this.Log().Warn(e, "Failed to retrieve group summaries: " + e.Message);
            }
            return result;
        }

        public Task<GroupSummary> GetModel(Guid id, bool summaryDataOnly = false)
        {
            throw new NotImplementedException("Group Summary is a collection pull down only synchronization");
        }

        /// <summary>
        /// Both arguments are ignored, and each call performs a full fetch with no cancellation
        /// token.
        /// </summary>
        public Task<IEnumerable<GroupSummary>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            return GetAsync();
        }

        public Task StoreModel(GroupSummary model)
        {
            throw new NotImplementedException("Group Summary is a collection pull down only synchronization");
        }

        public Task DeleteModel(GroupSummary model)
        {
            throw new NotImplementedException("Group Summary is a collection pull down only synchronization");
        }
    }
}
