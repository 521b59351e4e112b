/*
 * Declares the remote client for equipment. It extends ISynchronizableSource<Equipment> with get,
 * list, create, update and delete calls, and each call accepts an optional
 * CancellationTokenSource.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;
using System.Threading;

namespace DalleVik.Portable.Services.Equipments
{
	public interface IEquipmentServiceClient : ISynchronizableSource<Equipment>
	{
		Task Delete(Equipment model, CancellationTokenSource tokenSource = null);
		Task<Equipment> Get(Guid id, CancellationTokenSource tokenSource = null);
		/// <summary>
		/// receivedAfter has no default and must be passed, although null is allowed. Deleted items
		/// are included by default.
		/// </summary>
		Task<IEnumerable<Equipment>> GetAll(DateTime? receivedAfter, bool includeDeleted = true, System.Threading.CancellationTokenSource tokenSource = null);
		Task Update(Equipment model, CancellationTokenSource tokenSource = null);
		Task Create(Equipment model, CancellationTokenSource tokenSource = null);
	}
}
