/*
 * Stores ride recordings in an Akavache blob cache through the base repository, and keeps each
 * ride's list of position points in a separate cache entry. Position reads try that entry first
 * and, when it is absent, parse the ride's recorder file. Rides from the server are written
 * together with their positions, and the sync-facing reads attach positions to each ride. A hard
 * delete removes the positions entry along with the ride; a soft delete keeps it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Recorded rides; each ride's recorded positions are kept beside it under "positions-{ride Guid}".
    /// </summary>
    public class RideRecordingRepository : Repository<RideRecording>, IRideRecordingRepository
    {
        readonly IBlobCache blobCache;
        readonly PositionDetailsParser parser;

        public RideRecordingRepository(IBlobCache blobCache, PositionDetailsParser parser = null) : base(blobCache)
        {
            this.blobCache = blobCache;
            this.parser = parser;
        }

        /// <summary>
        /// Derived from the ride's GuidKey, which is also the key used for the ride itself, so each
        /// ride has one positions entry.
        /// </summary>
        static string PositionsKey(RideRecording ride) => "positions-" + ride.GuidKey;

        public SyncType SyncType => SyncType.Local;

        public Task<RideRecording> GetModel(Guid id, bool summaryDataOnly = false) => Get(id.ToString(), true);

        public async Task<IEnumerable<RideRecording>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // A null receivedAfter keeps every ride; otherwise only rides modified strictly after
            // it are kept. Each kept ride is then loaded with its positions, one read at a time.
            var rides = (await GetAll(true).ConfigureAwait(false)).Where(r => receivedAfter == null || r.LastModifiedDate > receivedAfter).ToList();
            foreach (var ride in rides)
                ride.PositionDetails = await GetPositionDetails(ride).ConfigureAwait(false);
            return rides;
        }

        public Task StoreModel(RideRecording model) => Upsert(model, false, true, true);

        public Task DeleteModel(RideRecording model) => Delete(model.GuidKey, true, true);

        /// <summary>
        /// The latest-started ride that has no stop time.
        /// </summary>
        public async Task<RideRecording> GetMostRecentIncompleteRide()
            => (await GetAll().ConfigureAwait(false)).Where(r => r.StopTime == null).OrderByDescending(r => r.StartTime).FirstOrDefault();

        public Task<List<PositionDetail>> GetRidePositionLogs(RideRecording ride) => GetPositionDetails(ride);

        public async Task<PolyLine> GetRidePolyline(Guid id)
        {
            var line = new PolyLine { LineType = LineType.TrackedRide };
            line.Coordinates.AddRange((await GetPositionDetails(await GetModel(id))).Select(p => new GeoCoordinate(p.Latitude, p.Longitude)));
            // Bounds are set only when there is at least one point; a ride without positions
            // returns a line with no bounds.
            if (line.Coordinates.Count > 0)
            {
                // North is the largest latitude and west the smallest longitude, so points (10,
                // 20) and (12, 18) give north-west (12, 18) and south-east (10, 20).
                line.NorthWestBound = new GeoCoordinate(line.Coordinates.Max(c => c.Latitude), line.Coordinates.Min(c => c.Longitude));
                line.SouthEastBound = new GeoCoordinate(line.Coordinates.Min(c => c.Latitude), line.Coordinates.Max(c => c.Longitude));
            }
            return line;
        }

        public async Task<List<PositionDetail>> GetPositionDetails(RideRecording ride)
        {
            try
            {
                // Only a missing key leads to the fallback; any other cache error propagates to
                // the caller.
                return await blobCache.GetObject<List<PositionDetail>>(PositionsKey(ride)).ToTask().ConfigureAwait(false);
            }
            catch (KeyNotFoundException)
            {
                // A ride recorded on this phone has its positions in the recorder's file.
                return (parser == null ? null : await parser.ParseFile(ride.PositionsFile).ConfigureAwait(false)) ?? new List<PositionDetail>();
            }
        }

        /// <summary>
        /// Stores a ride that came from the server, with its positions.
        /// </summary>
        public async Task AddOrUpdateRemoteRide(RideRecording ride, List<PositionDetail> positionDetails)
        {
            await Upsert(ride, false, true).ConfigureAwait(false);
            // A null list is stored as empty, so later reads find the cache entry and skip the
            // recorder file.
            await blobCache.InsertObject(PositionsKey(ride), positionDetails ?? new List<PositionDetail>()).ToTask().ConfigureAwait(false);
        }

        public async Task DeleteRideAndFiles(RideRecording ride, bool softDelete = true)
        {
            await Delete(ride.GuidKey, softDelete).ConfigureAwait(false);
            // A soft delete keeps the positions entry; only a hard delete invalidates it.
            if (!softDelete)
                await blobCache.Invalidate(PositionsKey(ride)).ToTask().ConfigureAwait(false);
        }

        public async Task HardDeleteAllRidesAndFiles()
        {
            // The rides are copied to a list first and then hard-deleted one by one, each together
            // with its positions entry.
            foreach (var ride in (await GetAll(true).ConfigureAwait(false)).ToList())
                await DeleteRideAndFiles(ride, false).ConfigureAwait(false);
        }
    }
}
