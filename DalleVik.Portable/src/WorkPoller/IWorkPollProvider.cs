/*
 * Pollable work unit: an async can-execute gate, the async task, PollerAppStateValue flags, and an
 * execution-time history that is recorded and reset.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.WorkPoller
{
  public interface IWorkPollProvider
  {
    Guid Id { get; }
    String Name { get; }
    Func<Task<Boolean>> CanExecuteProviderTask { get; }
    Func<Task> ProviderTask { get; }
    PollerAppStateValue PollerAppStates { get; }
    List<DateTime> ExecutionHistory { get; }

    void RecordExecutionDetails ( DateTime executedDateTime,
      String details = "" );

    void ResetExecutions ();
  }
}
