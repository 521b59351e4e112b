using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.AppState
{
    /// <summary>
    /// Ensures that BLE operations do not start while the app is backgrounded.
    /// </summary>
    public interface IAppInForegroundGate
    {
        /// <summary>
        /// Returns true if the app is in foreground immediately, otherwise waits for return to foreground up to timeout.
        /// </summary>
        Task<bool> EnsureInForeground(TimeSpan timeout);
    }
}
