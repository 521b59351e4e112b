/*
 * Tracks whether the app is in the foreground and tells listeners when that flag flips. Only
 * subclasses can change it, through the protected setter, and it starts as false.
 */
using System;

namespace DalleVik.Portable
{
    public delegate void StateChanged(bool foreground);

    public class BackgroundService : IBackgroundService
    {
        bool foreground;

        public BackgroundService ()
        {
        }

        public event StateChanged OnStateChanged;

        public event EventHandler<bool> ForegroundChanged;

        public bool Foreground
        {
            get
            {
                return foreground;
            }
            protected set
            {
                // Assigning the current value raises nothing. On a real change the StateChanged
                // delegate event fires first, then ForegroundChanged, both with the new value.
                if (foreground != value)
                {
                    foreground = value;
                    if (OnStateChanged != null)
                    {
                        OnStateChanged(value);
                    }
                    ForegroundChanged?.Invoke(this, value);
                }
            }
        }
    }
}
