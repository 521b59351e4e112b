/*
 * Event data telling handlers whether a session is active; fixed at construction.
 */
using System;

namespace DalleVik.Portable.Services
{
    public class SessionChangedEventArgs : EventArgs
    {
        public bool IsSessionActive { get; private set; }

        public SessionChangedEventArgs(bool isSessionActive)
        {
            IsSessionActive = isSessionActive;
        }
    }
}
