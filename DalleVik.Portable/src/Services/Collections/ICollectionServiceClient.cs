/*
 * Declares the remote client for collections. It extends ISynchronizableSource<Collection> with
 * fetch, content, create, update and delete calls, and each call takes an optional
 * CancellationTokenSource that defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services.Collections
{
	public interface ICollectionServiceClient : ISynchronizableSource<Collection>
	{
		/// <summary>
		/// By default GetAll applies no receivedAfter filter and includes deleted collections. It
		/// also keeps ride position data unless skipRidePositionData is true.
		/// </summary>
		Task<IEnumerable<Collection>> GetAll(DateTime? receivedAfter = null, bool includeDeleted = true, bool skipRidePositionData = false, System.Threading.CancellationTokenSource tokenSource = null);
		Task<Collection> Get(Guid guid, System.Threading.CancellationTokenSource tokenSource = null);
       	Task<CollectionContents> GetCollectionContent(Guid id, System.Threading.CancellationTokenSource tokenSource = null);
		Task Update(Collection collection, System.Threading.CancellationTokenSource tokenSource = null);
      	Task Create(Collection collection, System.Threading.CancellationTokenSource tokenSource = null);
       	Task Delete(Collection collection, System.Threading.CancellationTokenSource tokenSource = null);
	}
}
