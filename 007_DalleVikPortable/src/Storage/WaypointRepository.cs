using Akavache;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
	/// <summary>
	/// Waypoint storage with all behaviour coming from Repository over the given Akavache cache.
	/// </summary>
	public class WaypointRepository : Repository<Waypoint>
	{
		public WaypointRepository (IBlobCache blobCache) : base(blobCache)
		{
		}
	}
}
