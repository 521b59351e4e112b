/*
 * Asynchronous contract for fetching points of interest by position within a metre radius, by id,
 * or as all sponsors relative to a last-update date.
 */
using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable
{
    public interface IPlaceServiceClient
    {
        /// <summary>
        /// Each method takes an optional CancellationTokenSource, not a token, which defaults to
        /// null.
        /// </summary>
        Task<IEnumerable<PointOfInterest>> Get(double latitude, double longitude, double metersRadius, bool includeClubSponsors = true, CancellationTokenSource tokenSource = null);

        Task<PointOfInterest> Get(string id, CancellationTokenSource tokenSource = null);

        Task<IEnumerable<PointOfInterest>> GetAllSponsors(DateTime lastUpdateDate, bool includeInactive = false, bool includeDeleted = false, CancellationTokenSource tokenSource = null);
    }
}
