using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.Synchronizer2
{
    public static class SyncReportingExtensions
    {
        /// <summary>
        /// Awaits the task, then hands the report to onSuccess; on a failure hands report and exception to onFailure and rethrows.
        /// </summary>
        public static async Task WithSyncReporting(this Task task, SyncReport report, Action<SyncReport> onSuccess, Action<SyncReport, Exception> onFailure = null)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                onFailure?.Invoke(report, e);
                throw;
            }

            onSuccess?.Invoke(report);
        }

        /// <summary>
        /// As above, onSuccess also getting the task's result.
        /// </summary>
        public static async Task<T> WithSyncReporting<T>(this Task<T> task, SyncReport report, Action<SyncReport, T> onSuccess, Action<SyncReport, Exception> onFailure = null)
        {
            T result;
            try
            {
                result = await task;
            }
            catch (Exception e)
            {
                onFailure?.Invoke(report, e);
                throw;
            }

            onSuccess?.Invoke(report, result);
            return result;
        }

        public static bool IsSameItem(this ISynchronizable model, ISynchronizable other) =>
            model != null && other != null && model.Guid == other.Guid;
    }
}
