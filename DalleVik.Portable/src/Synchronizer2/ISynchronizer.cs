/*
 * Asynchronous synchronization entry points, each returning a SyncReport: an untyped call, or a
 * call for one model type by one id, one instance, several ids, several instances, or the type as
 * a whole. Every overload defaults to SyncType.CVC with full rather than summary-only data, and
 * GetLastSynchronized reads a nullable time per type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Synchronizer2
{
  public interface ISynchronizer
  {
    Task<SyncReport> Synchronize(
      SyncType syncType = SyncType.CVC,
      bool syncSummaryDataOnly = false);
    Task<SyncReport> Synchronize<T>(
      Guid id,
      SyncType syncType = SyncType.CVC,
      bool syncSummaryDataOnly = false)
      where T : ModelBase, ISynchronizable;
    Task<SyncReport> Synchronize<T>(
      T model,
      SyncType syncType = SyncType.CVC,
      bool syncSummaryDataOnly = false)
      where T : ModelBase, ISynchronizable;
		Task<SyncReport> Synchronize<T>(
      IEnumerable<Guid> ids,
      SyncType syncType = SyncType.CVC,
      bool syncSummaryDataOnly = false)
      where T : ModelBase, ISynchronizable;
		Task<SyncReport> Synchronize<T>(
      IEnumerable<T> models,
      SyncType syncType = SyncType.CVC,
      bool syncSummaryDataOnly = false)
      where T : ModelBase, ISynchronizable;
		/// <summary>
		/// This overload has no parameter of type T, so callers must always name T explicitly.
		/// </summary>
		Task<SyncReport> Synchronize<T>(
      SyncType syncType = SyncType.CVC,
      bool syncSummaryDataOnly = false)
      where T : ModelBase, ISynchronizable;
		Task<DateTime?> GetLastSynchronized<T>()
      where T : ModelBase, ISynchronizable;
  }
}
