using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Synchronizer2
{
	/// <summary>
	/// Local or remote store the synchronizer reads from and writes to for one model type.
	/// </summary>
	public interface ISynchronizableSource<ModelType> where ModelType : ISynchronizable
	{
		Task<ModelType> GetModel(Guid id, bool summaryDataOnly = false);
		/// <summary>
		/// A null receivedAfter sets no received-after date filter.
		/// </summary>
		Task<IEnumerable<ModelType>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null);

		/// <summary>
		/// Stores a model object,  Implementation need to be aware that the model might exist already.
		/// Implementations of this interface should discriminate based on the LastModifiedDate and DeletionDate
		/// properties to determine if a store is required.
		/// </summary>
		Task StoreModel(ModelType model);
		/// <summary>
		/// DeleteModel is separate from soft deletion, which is carried by DeletionDate on the
		/// model.
		/// </summary>
		Task DeleteModel(ModelType model);

		/// <summary>
		/// Some objects need separate instructions based on the source of the synchronization request, i.e. LM/CVC or EXO,
		/// where we expect this to be synchronized.
		/// </summary>
		SyncType SyncType { get; }
	}
}
