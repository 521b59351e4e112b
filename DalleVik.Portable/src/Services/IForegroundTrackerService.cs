/*
 * Contract for app foreground sessions: start and stop one, read foreground seconds, and receive
 * SessionChanged events.
 */
using System;

namespace DalleVik.Portable.Services
{
    public interface IForegroundTrackerService
    {
        bool IsAppBackgrounded { get; }

        event EventHandler<SessionChangedEventArgs> SessionChanged;

        void StopSession();

        double GetAppForegroundTimeInSeconds();

        void StartSession();
    }
}
