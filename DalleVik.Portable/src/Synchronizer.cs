/*
 * Runs one full synchronization pass when the user is signed in. The waypoint, vehicle, ride and
 * stored-model synchronizers are awaited one after another in that fixed order. Each step has its
 * own try/catch, so a failure is logged and sets the result to false without stopping the later
 * steps. The IsSynching property guards against overlapping calls: it is set before the first step
 * and cleared after the last, and a SyncCompleteMessage is then published.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Entities;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable
{
    public class Synchronizer : ISynchronizer, IMessenger, IEnableLogger
    {
        private readonly WaypointSynchronizer waypointSynchronizer;
        private readonly Sync.VehicleSynchronizer vehicleSynchronizer;
        private readonly Sync.RideSynchronizer rideSynchronizer;
        private readonly Synchronizer2.ISynchronizer modelSynchronizer;

        private readonly AuthenticationStateMachine authenticationStateMachine;

        public Synchronizer(WaypointSynchronizer waypointSynchronizer, Sync.VehicleSynchronizer vehicleSynchronizer, Sync.RideSynchronizer rideSynchronizer, AuthenticationStateMachine authenticationStateMachine, Synchronizer2.ISynchronizer modelSynchronizer)
        {
            this.modelSynchronizer = modelSynchronizer;
            this.waypointSynchronizer = waypointSynchronizer;
            this.vehicleSynchronizer = vehicleSynchronizer;
            this.rideSynchronizer = rideSynchronizer;
            this.authenticationStateMachine = authenticationStateMachine;

            IsSynching = false;
        }

        /// <summary>
        /// Returns false if the user is not signed in, a run is already in progress, or any of the
        /// four steps failed.
        /// </summary>
        public async Task<bool> SynchronizeAll()
        {
            var returnValue = true;

            // A call made while IsSynching is already true takes the else branch and returns false
            // at once, instead of starting a second, overlapping pass.
            if (authenticationStateMachine.IsAuthenticated && !IsSynching)
            {
                IsSynching = true;

                try
                {
                    // ConfigureAwait(false) means the later steps, including the Publish call, may
                    // continue on a thread-pool thread rather than on the caller's context.
                    await waypointSynchronizer.Synchronize().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this.Log().ErrorException("Error in synchronization of waypoints", ex);
                    // Recording the failure here without returning lets the vehicle, ride and
                    // model steps still run. For example, a waypoint error still ends in a
                    // completed pass whose result is false.
                    returnValue = false;
                }
              

                try
                {
                    await vehicleSynchronizer.Synchronize().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this.Log().ErrorException("Error in synchronization of vehicles", ex);
                    returnValue = false;
                }
                

                try
                {
                    await rideSynchronizer.Synchronize().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this.Log().ErrorException("Error in synchronization of rides", ex);
                    returnValue = false;
                }

                // The later synchronizer fills the stores that the garage and the newer services read.
                try
                {
                    await modelSynchronizer.Synchronize().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this.Log().ErrorException("Error in synchronization of the stored models", ex);
                    returnValue = false;
                }
                

                // This is reached after every step because each catch absorbs its own step's
                // exception. The guard is therefore cleared and subscribers are notified even when
                // some steps failed.
                IsSynching = false;

                this.Publish(new SyncCompleteMessage());
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        public bool IsSynching
        {
            get;
            private set;
        }
    }
}
