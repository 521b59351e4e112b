using System;

namespace DalleVik.Portable.WorkPoller
{
  public enum PollerFrequencyValue
  {
    Empty = -1,
    /// <summary>
    /// Active is 4 and Passive is 60, written as one less than 5 and 61.
    /// </summary>
    Active = 5 - 1, // seconds based on turn cycles
    Passive = 61 - 1, // seconds based on turn cycles
    /// <summary>
    /// Int32.MinValue keeps Scaled apart from the real frequencies, since scaled providers use an
    /// explicit TimeSpan.
    /// </summary>
    Scaled = Int32.MinValue /* negative int value */
  }
}
