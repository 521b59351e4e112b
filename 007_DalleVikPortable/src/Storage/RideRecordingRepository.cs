using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Recorded rides; each ride's recorded positions are kept beside it under "positions-{ride Guid}".
    /// </summary>
    public class RideRecordingRepository : Repository<RideRecording>
    {
        readonly IBlobCache blobCache;

        public RideRecordingRepository(IBlobCache blobCache) : base(blobCache)
        {
            this.blobCache = blobCache;
        }

        static string PositionsKey(RideRecording ride) => "positions-" + ride.GuidKey;

        public async Task<List<PositionDetail>> GetPositionDetails(RideRecording ride)
        {
            try
            {
                return await blobCache.GetObject<List<PositionDetail>>(PositionsKey(ride)).ToTask().ConfigureAwait(false);
            }
            catch (KeyNotFoundException)
            {
                return new List<PositionDetail>();
            }
        }

        /// <summary>
        /// Stores a ride that came from the server, with its positions.
        /// </summary>
        public async Task AddOrUpdateRemoteRide(RideRecording ride, List<PositionDetail> positionDetails)
        {
            await Upsert(ride, false, true).ConfigureAwait(false);
            await blobCache.InsertObject(PositionsKey(ride), positionDetails ?? new List<PositionDetail>()).ToTask().ConfigureAwait(false);
        }

        public async Task DeleteRideAndFiles(RideRecording ride, bool softDelete = true)
        {
            await Delete(ride.GuidKey, softDelete).ConfigureAwait(false);
            if (!softDelete)
                await blobCache.Invalidate(PositionsKey(ride)).ToTask().ConfigureAwait(false);
        }

        public async Task HardDeleteAllRidesAndFiles()
        {
            foreach (var ride in (await GetAll(true).ConfigureAwait(false)).ToList())
                await DeleteRideAndFiles(ride, false).ConfigureAwait(false);
        }
    }
}
