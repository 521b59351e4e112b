using System;

namespace DalleVik.Portable
{
    /// <summary>
    /// Whether the app is in the foreground, and when that changes.
    /// </summary>
    public interface IBackgroundService
    {
        bool Foreground { get; }
        event EventHandler<bool> ForegroundChanged;
    }
}
