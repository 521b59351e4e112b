/*
 * Lets a caller wait, up to a timeout, until the background service reports the app in front.
 * EnsureInForeground subscribes to ForegroundChanged and blocks on a semaphore that the handler
 * releases once. The waitPending flag, shared by both methods, limits this to one waiter at a
 * time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.AppState;

namespace DalleVik.Portable
{
    public class AppInForegroundGate : IAppInForegroundGate
    {
        private readonly IBackgroundService backgroundService;
        /// <summary>
        /// Starts with no permits, so WaitAsync blocks until the handler releases it.
        /// </summary>
        private SemaphoreSlim foregroundSemaphore = new SemaphoreSlim(0, 1);
        private bool waitPending = false;

        public AppInForegroundGate(IBackgroundService backgroundService)
        {
            this.backgroundService = backgroundService;
        }

        public async Task<bool> EnsureInForeground(TimeSpan timeout)
        {
            // Already in front, so this returns at once without subscribing or touching the semaphore.
            if (backgroundService.Foreground)
            {
                return true;
            }

            // A second caller arriving during an outstanding wait gets false at once.
            if (waitPending)
            {
                return false;
            }

            try
            {
                waitPending = true;
                backgroundService.ForegroundChanged += BackgroundService_ForegroundChanged;
                await this.foregroundSemaphore.WaitAsync(timeout);
                // Rechecks the flag instead of trusting WaitAsync's timeout result.
                return backgroundService.Foreground;
            }
            finally
            {
                backgroundService.ForegroundChanged -= BackgroundService_ForegroundChanged;
                waitPending = false;
            }
        }

        void BackgroundService_ForegroundChanged(object sender, bool e)
        {
            if (backgroundService.Foreground && waitPending)
            {
                // Cleared first so a repeated event cannot release twice.
                waitPending = false;
                foregroundSemaphore.Release();
            }
        }
    }
}
