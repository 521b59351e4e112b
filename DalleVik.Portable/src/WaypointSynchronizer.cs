/*
 * Fits waypoints into the generic synchronizer base. The repository supplies the local models and
 * the service client supplies the remote ones. The base fills the persist, delete, create and
 * update lists, and this class only applies them. Each change is one awaited call, made strictly
 * one after another.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;
using DalleVik.Portable.Sync;
using Akavache;

namespace DalleVik.Portable
{
	public class WaypointSynchronizer : SynchronizerBase<Waypoint>, IEnableLogger
	{
		private WaypointRepository waypointRepository;
		private IWaypointServiceClient waypointServiceClient;

		public WaypointSynchronizer (WaypointRepository waypointRepository, IWaypointServiceClient waypointServiceClient)
		{
			this.waypointRepository = waypointRepository;
			this.waypointServiceClient = waypointServiceClient;
		}

		protected override async Task<IEnumerable<Waypoint>> GetLocalModels ()
		{
			return await waypointRepository.GetAll(true);
		}

		protected override async Task<IEnumerable<Waypoint>> GetRemoteModels ()
		{
			// With ConfigureAwait(false), the continuation does not need to resume on the caller's
			// synchronization context.
			return await waypointServiceClient.Get().ConfigureAwait(false);
		}

		/// <summary>
		/// Inserts and updates are written first, then deletes. A waypoint found in both
		/// lists therefore ends up deleted.
		/// </summary>
		protected override async Task UpdateLocalModels ()
		{
			foreach (var newLocalWaypoint in LocalsToPersist) {
				await waypointRepository.Upsert(newLocalWaypoint, false);
			}
			foreach (var deletedWaypoint in LocalsToDelete) {
				await waypointRepository.Delete(deletedWaypoint.GuidKey, false);
			}
		}

		/// <summary>
		/// Remote creates run first, then updates, then deletes. If any call throws, the exception
		/// ends the method and the remaining calls are not made.
		/// </summary>
		protected override async Task UpdateRemoteModels ()
		{
			foreach (var newLocalWaypoint in RemotesToCreate) {
				await waypointServiceClient.Add(newLocalWaypoint).ConfigureAwait(false);
			}
			foreach (var updatedWaypoint in RemotesToUpdate) {
				await waypointServiceClient.Update(updatedWaypoint).ConfigureAwait(false);
			}
			foreach (var deletedWaypoint in RemotesToDelete) {
				await waypointServiceClient.Delete(deletedWaypoint).ConfigureAwait(false);
			}
		}
	}
}
