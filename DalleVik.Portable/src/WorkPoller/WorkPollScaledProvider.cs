/*
 * A provider that counts its recorded executions and expires once that count passes a limit, or as
 * soon as its can-run predicate answers false. The service checks HasExpired after each run and
 * unregisters the provider once it returns true.
 */
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.WorkPoller
{
    public class WorkPollScaledProvider : WorkPollProvider
    {
        public int ScaledExecutionCount { get; protected set; } = 0;

        public int MaxExecutionCount { get; set; } = 0;

        public WorkPollScaledProvider(string name, Func<Task> taskProvider, PollerAppStateValue pollerAppStates, int maxExecutionCount) : base(name, taskProvider, pollerAppStates)
        {
            this.MaxExecutionCount = maxExecutionCount;
        }

        public WorkPollScaledProvider(string name, Func<Task> taskProvider, PollerAppStateValue pollerAppStates, Func<Task<bool>> canExecuteTaskProvider, int maxExecutionCount) : base(name, taskProvider, pollerAppStates, canExecuteTaskProvider)
        {
            this.MaxExecutionCount = maxExecutionCount;
        }

        protected WorkPollScaledProvider(int maxExecutionCount)
        {
            this.MaxExecutionCount = maxExecutionCount;
        }

        public override void RecordExecutionDetails(DateTime executedDateTime, string details = "")
        {
            base.RecordExecutionDetails(executedDateTime, details);
            // Counts every recorded execution, including failed attempts that the service records
            // with an error message.
            this.ScaledExecutionCount++;
        }

        public override void ResetExecutions()
        {
            base.ResetExecutions();
            this.ScaledExecutionCount = 0;
        }

        public async Task<bool> HasExpired()
        {
            bool result = false;
            // With MaxExecutionCount 3 this turns true on the fourth recorded execution (4 > 3);
            // while within the limit, the predicate is awaited instead.
            if (this.ScaledExecutionCount > this.MaxExecutionCount)
                result = true;
            else
                result = !await this.CanExecuteProviderTask();

            return result;
        }
    }
}
