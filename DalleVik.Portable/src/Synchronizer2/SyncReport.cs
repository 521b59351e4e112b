/*
 * Collects the entries of a synchronization run, stamps its start and end times, and turns
 * failures into logged errors or thrown exceptions. Callers add entries through the Log overloads
 * while syncing; the overloads taking a model create a ModelSyncLog, successful or not, and
 * Failures selects the unsuccessful ones. Finish stamps EndTime and, given a logger, writes errors
 * while skipping a fixed set of exception types. Reports can be merged with +, which folds the
 * second into the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib;
using Newtonsoft.Json;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.Synchronizer2
{
    public class SyncLog
    {
        public string Message { get; set; }
        public Exception Exception { get; set; }
        /// <summary>
        /// Defaults to the moment the entry is created.
        /// </summary>
        public DateTime Time { get; set; } = SyncTime.UtcNow;
    }
    
    public class SyncReport
    {
        public const string LogTag = "[Sync]";

        /// <summary>
        /// Messages for the exception-and-model overload of Log; an action missing from this table
        /// makes that overload throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<SyncAction, string> errorMessages = new Dictionary<SyncAction, string>
        {
            [SyncAction.LocalStore] = "Failed to store model locally.",
            [SyncAction.LocalDelete] = "Failed to delete model locally.",
            [SyncAction.RemoteStore] = "Failed to store model remotely.",
            [SyncAction.RemoteDelete] = "Failed to delete model remotely.",
            [SyncAction.LocalAndRemoteStoreWithMerged] = "Failed to store merged model locally and remotely.",
            [SyncAction.Nothing] = string.Empty,
        };

        /// <summary>
        /// Matched by exact type in ShouldIgnoreException, so subclasses of these types are still
        /// logged.
        /// </summary>
        private static readonly List<Type> exceptionsToIgnore = new List<Type>
        {
            typeof(NetworkUnreachableException),
            typeof(RideTooShortException),
            typeof(ArgumentNullException),
            typeof(IncompleteRideException),
        };

        public SyncType SyncType { get; set; }
        public DateTime StartTime { get; set; } = SyncTime.UtcNow;
        public DateTime EndTime { get; set; }
        /// <summary>
        /// A lazy query over Logs, so it reflects entries added after it was read; only
        /// ModelSyncLog entries can count as failures.
        /// </summary>
        public IEnumerable<ModelSyncLog> Failures =>
            Logs == null
                ? new List<ModelSyncLog>()
                : from l in Logs.OfType<ModelSyncLog>() where !l.Successful select l;
        /// <summary>
        /// The private setter means only CombineReports replaces the list.
        /// </summary>
        public IList<SyncLog> Logs { get; private set; } = new List<SyncLog>();

        public override string ToString()
        {
            // Serializes the whole report, including the computed Failures and any exceptions, as
            // indented JSON.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public void Log(string message)
        {
            var sl = new SyncLog {Message = message};
            Logs.Add(sl);
        }

        public void Log(string message, Exception exception)
        {
            var log = new SyncLog { Message = message, Exception = exception };
            Logs.Add(log);
        }

        public void Log(ISynchronizable model, SyncAction syncAction)
        {
            var log = new ModelSyncLog
            {
                ModelId = model.Guid,
                ModelType = model.GetType(),
                Action = syncAction,
                Successful = true,
            };
            Logs.Add(log);
        }

        public void Log(Exception exception, ISynchronizable model, SyncAction syncAction)
        {
            var log = new ModelSyncLog
            {
                Message = errorMessages[syncAction],
                ModelId = model.Guid,
                ModelType = model.GetType(),
                Exception = exception,
                Action = syncAction,
                Successful = false,
            };
            Logs.Add(log);
        }

        public void Log(string message, Exception exception, ISynchronizable model, SyncAction syncAction)
        {
            var log = new ModelSyncLog
            {
                Message = message,
                ModelId = model.Guid,
                ModelType = model.GetType(),
                Exception = exception,
                Action = syncAction,
                Successful = false,
            };
            Logs.Add(log);
        }

        public void Finish(IEnableLogger logger = null)
        {
            EndTime = SyncTime.UtcNow;
            if (logger != null)
            {
                SendLogs(logger);
            }
        }

        public IEnumerable<ModelSyncLog> GetLogEntriesForModel(ISynchronizable model)
        {
            // Matches on Guid alone, so entries for different model types that share a Guid are
            // all returned.
            return from l in Logs.OfType<ModelSyncLog>() where l.ModelId == model.Guid select l;
        }

        public void ThrowExceptionFor<T>() where T : Exception
        {
            if (Failures.Any())
            {
                foreach (var sl in Failures)
                {
                    var exception = sl.Exception;
                    if (exception != null)
                    {
                        // A failure whose own exception is T is thrown first; otherwise its inner
                        // exceptions are searched. The first match in log order is thrown, and the
                        // method returns normally when nothing matches.
                        if (sl.Exception is T e)
                        {
                            throw e;
                        }

                        var innerExceptions = exception.GetInnerExceptions().OfType<T>();
                        if (innerExceptions.Any())
                        {
                            throw innerExceptions.First();
                        }
                    }
                }
            }
        }

        public void ThrowAllExceptions()
        {
            // Failures without an exception are skipped; if none carries one, nothing is thrown.
            var exceptions = Failures.Select(sl => sl.Exception).Where(e => e != null);
            if (exceptions.Any())
            {
                throw new AggregateException(exceptions);
            }
        }

        public void ThrowExceptionsForActions(params SyncAction[] actions)
        {
            // Only failures whose Action is listed are considered; an empty list matches nothing
            // and throws nothing.
            var exceptions = Failures.Where(f => actions.Contains(f.Action)).Select(sl => sl.Exception).Where(e => e != null);
            if (exceptions.Any())
            {
                throw new AggregateException(exceptions);
            }
        }
        
        /// <summary>
        /// Mutates and returns a, so a + b changes the left report in place; with one null operand
        /// the other is returned as is, and two nulls give null.
        /// </summary>
        public static SyncReport operator +(SyncReport a, SyncReport b)
        {
            if (a == null)
            {
                return b;
            }

            if (b == null)
            {
                return a;
            }

            a.CombineReports(b);
            return a;
        }

        private bool ShouldIgnoreException(Exception e)
        {
            if (e == null)
            {
                return false;
            }

            var type = e.GetType();
            return exceptionsToIgnore.Contains(type);
        }

        private void CombineReports(params SyncReport[] reports)
        {
            foreach (var sr in reports)
            {
                // Widens the span: a at 10:00–10:05 combined with 09:58–10:02 becomes 09:58–10:05.
                // An unset EndTime is default(DateTime), the minimum, so it never wins the Max.
                StartTime = new List<DateTime> { sr.StartTime, StartTime }.Min();
                EndTime = new List<DateTime> { sr.EndTime, EndTime }.Max();
                // Builds a new list with this report's entries first, then the other's.
                Logs = Logs.Concat(sr.Logs).ToList();
            }
        }

        private void SendLogs(IEnableLogger logger)
        {
            foreach (var log in Logs)
            {
                // An ignored exception type suppresses the entry whether or not it succeeded.
                if (log.Exception != null && ShouldIgnoreException(log.Exception))
                {
                    continue;
                }

                // Successful model entries are never written; plain entries are written as errors
                // even without an exception.
                if (log is ModelSyncLog syncLog)
                {
                    if (!syncLog.Successful)
                    {
                        logger.Log().Error(syncLog.Exception, $"{LogTag} {syncLog.Message}");
                    }
                }
                else if (log.Exception == null)
                {
                    logger.Log().Error($"{LogTag} {log.Message}");
                }
                else
                {
                    logger.Log().Error(log.Exception, $"{LogTag} {log.Message}");
                }
            }
        }
    }
} 
