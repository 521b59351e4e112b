using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage
{
	/// <summary>
	/// Waypoint storage with all behaviour coming from Repository over the given Akavache cache; the local sync source of waypoints.
	/// </summary>
	public class WaypointRepository : Repository<Waypoint>, ISynchronizableSource<Waypoint>
	{
		public WaypointRepository (IBlobCache blobCache) : base(blobCache)
		{
		}

		public SyncType SyncType => SyncType.Local;

		public Task DeleteModel(Waypoint model) => Delete(model.GuidKey, true, true);

		public Task<Waypoint> GetModel(Guid id, bool summaryDataOnly = false) => Get(id.ToString(), true);

		public async Task<IEnumerable<Waypoint>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
		{
			var result = await GetAll(true);
			return receivedAfter == null ? result : result.Where(w => w.LastModifiedDate > receivedAfter);
		}

		public Task StoreModel(Waypoint model) => Upsert(model, false, true, true);
	}
}
