using System;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Synchronizer2
{
	/// <summary>
	/// Contract every synced model keeps: a stable Guid key, server presence, and timestamps for
	/// comparing local and remote copies.
	/// </summary>
	public interface ISynchronizable
	{
		/// <summary>
		/// Identifying key of the object.  Used for synchronization.
		/// </summary>
		Guid Guid { get; }

		/// <summary>
		/// Indicates that the object has ever been stored on the server.
		/// </summary>
		bool ExistsOnServer { get; }

		/// <summary>
		/// Date and time that the Model was last created or updated.  Used for synchronization.
		/// Null if the date and time the model was last created or updated is not known, i.e. store-and-forward locally created data
		/// that hasn't actually received a date and time.
		/// </summary>
		DateTime? LastModifiedDate { get; }

		/// <summary>
		/// Indicates that the object has been soft deleted. Used for synchronization.
		/// </summary>
		DateTime? DeletionDate { get; }

		/// <summary>
		/// Indicates whether this object should be kept or overwritten (or merged) by comparing the details of the source object.
		/// Implementations need to examine the entire object and figure out what merge logic to use if this method
		/// returns Merge.
		/// </summary>
		ConflictResult ResolveConflict<T>(T remote, out T merged)
			where T: ModelBase, ISynchronizable;
	}
}
