/*
 * Collects messages of type TMessage from the event hub and passes them in batches to a derived
 * class on a 100 ms timer. Start creates the timer and subscribes. Each message that passes the
 * filter is queued with a SyncTime timestamp. On each tick, a non-empty queue is drained and
 * handed to UpdateAndIdle. Otherwise, if the last refresh is older than about the stale interval,
 * UpdateAndIdle is called with an empty array. Stop disposes the timer and unsubscribes. The
 * processingRefresh flag keeps a tick from starting work while the previous one is still running.
 */
using System;
using Splat;
using System.Threading.Tasks;
using System.Timers;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    public abstract class UpdateRegulator<TMessage> : IEnableLogger where TMessage : class
    {
        public class TimestampedMessage
        {
            public TMessage Message { get; set; }
            public DateTime Time { get; set; }
        }

        /// <summary>
        /// This is both the timer period and the margin subtracted in the staleness check.
        /// </summary>
        private const int TickRate = 100; // ms
        private TimeSpan maxInterval;
        private Timer timer;
        private Queue<TimestampedMessage> pendingUpdates;
        private DateTime timeOfLastRefresh;
        private bool processingRefresh;
        private Predicate<TMessage> filter;
        private IEventHub eventHub;
        private object subToken;


        public UpdateRegulator(TimeSpan staleRefreshInterval, IEventHub eventHub) : this(staleRefreshInterval, (TMessage _) => true)
        {
            // The chained constructor first resolves the hub from AppIoC; this assignment then
            // replaces it with the hub passed in.
            this.eventHub = eventHub;
        }

        /// <summary>
        /// Start subscribes through the app's event hub.
        /// </summary>
        public UpdateRegulator(TimeSpan staleRefreshInterval, Predicate<TMessage> filter)
        {
            this.eventHub = AppIoC.Resolve<IEventHub>();
            this.maxInterval = staleRefreshInterval;
            this.filter = filter;
            this.LastUpdate = null;
            this.timeOfLastRefresh = default(DateTime);
            this.processingRefresh = false;
            this.pendingUpdates = new Queue<TimestampedMessage>();
        }

        private void EnqueueNewUpdate(TMessage message)
        {
            // Messages rejected by the filter are discarded and never reach UpdateAndIdle.
            if( this.filter(message) )
            {
                var timestampedMessage = new TimestampedMessage
                {
                    Message = message,
                    Time = SyncTime.UtcNow
                };
                                 
                this.pendingUpdates.Enqueue(timestampedMessage);
            }
        }

        public TimestampedMessage LastUpdate { get; private set; }

        public virtual void Start()
        {
            // A second Start while running does nothing; after Stop, Start creates a new timer and
            // a new subscription.
            if( this.timer == null )
            {
                this.timer = new Timer(TickRate);

                // Elapsed is raised on a timer thread each period whether or not the previous
                // handler has finished, which is why OnTick checks processingRefresh.
                this.timer.Elapsed += async (object sender, ElapsedEventArgs e) =>
                {
                    await this.OnTick();
                };

                this.timer.Start();

                this.subToken = this.eventHub.Subscribe<TMessage>(this.EnqueueNewUpdate);
            }
        }

        public void Stop( )
        {
            if( this.timer != null )
            {
                this.timer.Stop();
                this.timer.Enabled = false;
                this.timer.Dispose();
                this.timer = null;
                // Uses the token saved by Start to remove the subscription.
                this.eventHub.Unsubscribe<TMessage>(this.subToken);
            }
        }

        private async Task OnTick()
        {
            // Skips this tick when the previous tick's awaited subclass work is still in progress.
            if (this.processingRefresh)
            {
                return;
            }
            
            try
            {
                this.processingRefresh = true;

                // Pending updates take priority; a stale refresh happens only on a tick with an
                // empty queue.
                if (this.HasPendingUpdates())
                {
                    await this.ProcessPendingUpdates();
                    return;
                }

                if (this.LastRefreshIsStale())
                {
                    await this.RefreshAsStale();
                    return;
                }
            }
            catch (InvalidOperationException ioe)
            {
                // Only an InvalidOperationException with this exact message text is swallowed; any
                // other is rethrown.
                if (!ioe.Message.Contains("Lost Furious Connection While Processsing"))
                {
                    throw;
                }

            } finally
            {
                this.processingRefresh = false;
            }

        }

        private bool HasPendingUpdates()
        {
            return this.pendingUpdates.Count > 0;
        }

        private async Task ProcessPendingUpdates()
        {
            var pendingUpdates = this.PullPendingUpdates();
            if (pendingUpdates != null
                && pendingUpdates.Count() > 0)
            {
                // The newest message in the batch becomes LastUpdate, and its enqueue time, not
                // the processing time, starts the stale timer.
                this.LastUpdate = pendingUpdates.LastOrDefault();                
                if (this.LastUpdate != null)
                {
                    this.timeOfLastRefresh = this.LastUpdate.Time;
                    await this.RefreshWithUpdates(pendingUpdates);
                    return;
                }
            }
        }

        private TimestampedMessage[] PullPendingUpdates()
        {
            var result = new List<TimestampedMessage>();
            // Empties the queue completely, so the batch holds messages in arrival order, oldest
            // first.
            while(this.pendingUpdates.Count > 0)
            {
                TimestampedMessage toBeRefreshed = this.pendingUpdates.Dequeue();
                result.Add(toBeRefreshed);
            }

            return result.ToArray();
        }

        private bool LastRefreshIsStale()
        {
            // No stale refresh happens until at least one message has been processed.
            if (this.LastUpdate == null)
            {
                return false;
            }

            double millisecondsSinceLastUpdate = (SyncTime.UtcNow - this.timeOfLastRefresh).TotalMilliseconds;
            // With maxInterval 1000 ms the threshold is 900 ms. After a refresh at t=0, the tick
            // at t=900 (900 > 900 is false) does nothing, and the tick at t=1000 refreshes.
            return millisecondsSinceLastUpdate > (this.maxInterval.TotalMilliseconds - TickRate);
        }

        private async Task RefreshAsStale()
        {
            // The stale timer is reset before the call, and LastUpdate is left unchanged.
            this.timeOfLastRefresh = SyncTime.UtcNow;
            await this.RefreshWithUpdates(new TimestampedMessage[] { });
        }

        private async Task RefreshWithUpdates(TimestampedMessage[] updates)
        {
            await this.UpdateAndIdle(updates);
        }

        /// <summary>
        /// Receives either the drained batch, oldest first, or an empty array for a stale refresh;
        /// the next tick waits until this completes.
        /// </summary>
        protected abstract Task UpdateAndIdle(TimestampedMessage[] newUpdates);

        
    }
}
