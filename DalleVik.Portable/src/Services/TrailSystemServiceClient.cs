/*
 * Fetches trail systems from the v1 trailsystems endpoint, optionally only those modified since a
 * date, and converts each returned DTO into a TrailSystem. Requests go through the base class's
 * MakeV2Request; a no-content reply or an empty or null body gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.Dto.V1;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services
{
	public class TrailSystemServiceClient : ServiceClientBase, ITrailSystemServiceClient, IEnableLogger
    {
        public TrailSystemServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService) : base(userRepository, configRepository, loginService) { AllowAsAnonymous = true; }

        public async Task<IEnumerable<TrailSystem>> Get(DateTime? modifiedSince = null)
        {
            // This overload passes a token source with no timeout, unlike the 30-second default
            // used when null is passed.
            return await this.Get(modifiedSince, new CancellationTokenSource());
        }

        public async Task<IEnumerable<TrailSystem>> Get(DateTime? modifiedSince = null, CancellationTokenSource tokenSource = null)
        {
            var listResult = new List<TrailSystemDto>();
            var currentTS = new List<TrailSystem>();

            if (tokenSource == null) tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));     // avoid null reference for MakeV2Request
            var taskUrl = "v1/trailsystems";

            if (modifiedSince != null)
                taskUrl += "?lastModifiedDate=" + modifiedSince.Value.ToString("yyyy-MM-dd");

            var response = await this.MakeV2Request(taskUrl, HttpMethod.Get, tokenSource, null, true);

            // A 204 reply returns the empty list without reading the body.
            if (response.StatusCode.Equals(HttpStatusCode.NoContent))
                return currentTS;

            listResult = await response.DeserializeResponse<List<TrailSystemDto>>();

            if (listResult == null || listResult.Count == 0) return currentTS;

            currentTS = listResult.Select(r => { return r.ConvertToTrailSystem(); }).ToList();

            return currentTS;
        }
    }
}
