/*
 * Registers poll providers at a PollerFrequencyValue, optionally running one at once, or scaled
 * providers at an explicit interval; providers are removed, looked up with their frequency, or
 * checked by Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.WorkPoller
{
  public interface IWorkPoller
  {
    Task RegisterWorkPollProvider(IWorkPollProvider workPollProvider,
      PollerFrequencyValue pollerFrequency,
      Boolean executeImmediately = false);

    Task RegisterWorkPollProvider(WorkPollScaledProvider scaledProvider,
      TimeSpan interval);

    Task UnregisterWorkPollProvider(Guid id);

    KeyValuePair<IWorkPollProvider, PollerFrequencyValue>
      FindRegisteredProvider(Guid id);

    Boolean HasRegisteredWorkFor(PollerFrequencyValue pollerFrequency,
      Guid id);
  }
}
