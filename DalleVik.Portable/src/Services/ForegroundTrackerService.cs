/*
 * Measures how long the app spends in the foreground. StartSession stamps the session start in
 * configuration, and StopSession adds the elapsed seconds to a running total and clears the stamp.
 * Each call also updates the backgrounded flag and raises SessionChanged with true for start and
 * false for stop. The accumulated total is what GetAppForegroundTimeInSeconds reports.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using DalleVik.Portable.Models;

    public class ForegroundTrackerService : IForegroundTrackerService
    {
        private readonly IConfigurationService configService;

        public ForegroundTrackerService(IConfigurationService configService)
        {
            this.configService = configService;
        }

        public event EventHandler<SessionChangedEventArgs> SessionChanged;

        /// <summary>
        /// False until StopSession is first called.
        /// </summary>
        public bool IsAppBackgrounded { get; private set; }

        public void StartSession()
        {
            this.configService.ApplyChanges(c =>
                {
                    // A second start without a stop overwrites this stamp, so the time before it
                    // is never added to the total.
                    c.SessionLastStartedTimeStamp = DateTime.UtcNow;
            });
            this.IsAppBackgrounded = false;
            this.SessionChanged?.Invoke(this, new SessionChangedEventArgs(true));
        }

        public void StopSession()
        {
            this.configService.ApplyChanges(c =>
                {
                    if (c.SessionLastStartedTimeStamp.HasValue)
                    {
                        // Example: a start at 10:00:00 and a stop at 10:05:00 add 300 seconds; a
                        // stop with no stamp adds nothing.
                        c.AppForegroundTimeSeconds += (DateTime.UtcNow - c.SessionLastStartedTimeStamp.Value).TotalSeconds;
                    }

                    // Clearing the stamp means a repeated stop cannot count the same interval
                    // twice.
                    c.SessionLastStartedTimeStamp = null;
            });
            this.IsAppBackgrounded = true;
            this.SessionChanged?.Invoke(this, new SessionChangedEventArgs(false));
        }

        public double GetAppForegroundTimeInSeconds()
        {
            return this.configService.CurrentConfiguration.AppForegroundTimeSeconds;
        }
    }
}
