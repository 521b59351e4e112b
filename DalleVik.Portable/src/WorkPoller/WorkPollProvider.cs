/*
 * Wraps one unit of pollable work: an async task, the app-state flags it may run under, an async
 * can-run predicate that defaults to true, and a record of recent runs. After each attempt the
 * poller calls RecordExecutionDetails, which keeps at most three timestamps, newest first, along
 * with the latest details text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.WorkPoller
{
    public class WorkPollProvider : IWorkPollProvider
    {
        public Guid Id { get; }

        public string Name { get; protected set; }

        public Func<Task> ProviderTask { get; protected set; }

        public Func<Task<bool>> CanExecuteProviderTask { get; protected set; } = () => Task.FromResult(true);

        public PollerAppStateValue PollerAppStates { get; protected set; }

        /// <summary>
        /// RecordExecutionDetails replaces this with a new list on each call, so a reference taken
        /// earlier does not see later entries.
        /// </summary>
        public System.Collections.Generic.List<DateTime> ExecutionHistory { get; protected set; } = new System.Collections.Generic.List<DateTime>();

        public DateTime? LastExecutedDateTime => this.ExecutionHistory?.OrderByDescending(a => a)?.FirstOrDefault();

        public string LastExecutedDetails { get; protected set; } = string.Empty;

        protected WorkPollProvider()
        {
            Id = Guid.NewGuid();
        }

        public WorkPollProvider(string name, Func<Task> taskProvider, PollerAppStateValue pollerAppStates) : this()
        {
            this.Name = name;
            this.ProviderTask = taskProvider;
            this.PollerAppStates = pollerAppStates;
        }

        public WorkPollProvider(string name, Func<Task> taskProvider, PollerAppStateValue pollerAppStates, Func<Task<bool>> canExecuteTaskProvider) : this(name, taskProvider, pollerAppStates)
        {
            this.CanExecuteProviderTask = canExecuteTaskProvider;
        }

        public virtual void RecordExecutionDetails(DateTime executedDateTime, string details = "")
        {
            int maxExecutionHistorySize = 3;

            // Leaves room for the new entry. With 3 stored it keeps the newest 2, giving 3 after
            // the add; with 1 stored it keeps 1, giving 2.
            var maxFetchSize = (ExecutionHistory.Count() >= maxExecutionHistorySize) ? maxExecutionHistorySize - 1 : ExecutionHistory.Count();

            var newExecutionHistory = new System.Collections.Generic.List<DateTime>(ExecutionHistory.OrderByDescending(a => a).Take(maxFetchSize));
            newExecutionHistory.Add(executedDateTime);

            // Sorted again so the list stays newest first even when executedDateTime is older than
            // the kept entries.
            this.ExecutionHistory = new System.Collections.Generic.List<DateTime>(newExecutionHistory.OrderByDescending(a => a));
            this.LastExecutedDetails = details;
        }

        public virtual void ResetExecutions()
        {
            this.ExecutionHistory.Clear();
            this.LastExecutedDetails = string.Empty;
        }
    }
}
