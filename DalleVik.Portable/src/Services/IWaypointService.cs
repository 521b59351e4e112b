using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
	/// <summary>
	/// Waypoint access over both the local cache and remote storage.
	/// </summary>
	public interface IWaypointService : IEntityService
	{
		/// <summary>
		/// The id is passed as a string, not a Guid.
		/// </summary>
		Task<Waypoint> Get(string guid);
		Task Delete(Waypoint waypoint);

		/// <summary>
		/// Gets all the waypoints cached to the local device.
		/// </summary>
		/// <returns>The local waypoints.</returns>
		Task<IEnumerable<Waypoint>> GetLocalWaypoints();

		/// <summary>
		/// Gets all the waypoints from remote storage (the cloud in this case).
		/// </summary>
		/// <returns>The remote waypoints.</returns>
		/// <param name="receivedAfter">Received after.</param>
		Task<IEnumerable<Waypoint>> GetRemoteWaypoints(DateTime? receivedAfter = null, bool includeDeleted = true, System.Threading.CancellationTokenSource tokenSource = null);


		/// <summary>
		/// Refresh local cached entities with remote values usings received date in "partial" sync.
		/// This is a convenience method that relies upon GetWaypoints() to "do the right thing":
		/// - If there are local values, get only the changed remote values
		/// - If the local store is empty, load all the remote values
		/// Note that this method does not clear the local cache prior to refreshing the collection's
		/// contents. Deleted entities are removed from the local store.
		/// </summary>
		/// <returns>The entities from local storage.</returns>
		/// <param name="receivedAfter">Received after.</param>
		/// <param name="includeDeleted"></param>
		/// <param name="tokenSource">optional CancellationTokenSource</param>
		Task<IEnumerable<Waypoint>> GetWaypoints(DateTime? receivedAfter = null, bool includeDeleted = true, System.Threading.CancellationTokenSource tokenSource = null);


		/// <summary>
		/// Saves the entities to local storage.
		/// </summary>
		/// <returns>The entities.</returns>
		/// <param name="waypoints">Waypoints.</param>
		Task SaveWaypoints(IEnumerable<Waypoint> waypoints);


		/// <summary>
		/// By default the last modified date is stamped on save; pass false to keep the date
		/// already on the waypoint, as when storing remote copies.
		/// </summary>
		Task UpsertWaypoint(Waypoint waypoint, bool setLastModifiedDate = true);

		/// <summary>
		/// Creates a waypoint at the given position and syncs it in one call.
		/// </summary>
		Task<Waypoint> CreateWaypointAtPositionAndSync(ILatLon position);
	}
}
