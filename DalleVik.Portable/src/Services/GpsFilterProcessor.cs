using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Decides per GPS update whether to keep it. Updates are dropped while the rider stays within
    /// the drift threshold of an anchor position. State covers one ride, so call Reset before each
    /// ride.
    /// </summary>
    public class GpsFilterProcessor : IGpsFilterProcessor, IEnableLogger
    {
        private readonly IConfigurationService configurationService;

        private int gpsFilterCount;
        private double gpsFilteringThreshold;
        private int gpsFilteringDuplicateLocationMinimum;
        private PositionDetail gpsFilteringPosition;
        
        public bool IsImprovedGpsFilteringOn { get; private set; }

        public bool IsImprovedGpsFilteringEngaged { get; private set; }

        public GpsFilterProcessor(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
        }
        
        /// <summary>
        /// Clears the drift state and reloads the settings. Until this runs,
        /// IsImprovedGpsFilteringOn is false, so every update is kept.
        /// </summary>
        public async Task Reset()
        {
            gpsFilterCount = 0;
            IsImprovedGpsFilteringEngaged = false;
            gpsFilteringPosition = null;

            // Check once per ride whether filtering is on/off.
            IsImprovedGpsFilteringOn = (await configurationService.GetPersistedProperty<bool>("IsImprovedGpsFilteringOn")).Value;
            gpsFilteringThreshold = (await configurationService.GetPersistedProperty<double>("ImprovedGpsFilteringMinimumMovementThresholdInMeters")).Value;
            gpsFilteringDuplicateLocationMinimum = (await configurationService.GetPersistedProperty<int>("ImprovedGpsFilteringDuplicateLocationMinimum")).Value;
        }

        /// <summary>
        /// Returns false only when filtering is on and more than the configured minimum of counted
        /// updates stayed near the anchor. Example with threshold 5 m and minimum 3: the first
        /// small step sets the anchor, the next three are counted 1 to 3 and kept, and the fifth
        /// small step is counted 4 and dropped.
        /// </summary>
        public bool ProcessGpsUpdate(PositionDetail update, PositionDetail lastUpdate, double deltaMeters)
        {
            if (!IsImprovedGpsFilteringOn)
            {
                return true; 
            }

            var includeUpdate = true;
                
            // If we haven't moved a minimum amount, count it as a duplicate.
            if (deltaMeters <= gpsFilteringThreshold)
            {
                // The anchor is the previous fix, not this one, so drift is measured from where
                // standing still began.
                if (gpsFilteringPosition == null)
                {
                    // Anchor the valid start position.
                    gpsFilteringPosition = lastUpdate;
                }
                else
                {
                    // We may be gps drifting.  Check if we've traveled from the anchor steadily.
                    var deltaFromStart = gpsFilteringPosition.DistanceTo(update).Meters;

                    // Checking against the anchor also catches slow steady movement, where each
                    // step is under the threshold but the steps add up.
                    if (deltaFromStart <= gpsFilteringThreshold)
                    {
                        // We are still be in the range of gps drifting, count it.
                        gpsFilterCount++;

                        if (gpsFilterCount > gpsFilteringDuplicateLocationMinimum)
                        {
                            // We've seen enough duplicates to confirm improved filtering mode is on.
                            includeUpdate = false;

                            if (!IsImprovedGpsFilteringEngaged)
                            {
                                IsImprovedGpsFilteringEngaged = true;
                                this.Log().Debug("Improved GPS Filtering starting.");
                            }

                            // The first dropped update logs as 1.
                            this.Log().Debug($"GPS Location {gpsFilterCount - gpsFilteringDuplicateLocationMinimum} filtered out.");
                        }
                        else
                        {
                            // Count of duplicate locations still in gps drifting range.
                            this.Log().Debug($"GPS Location {gpsFilterCount} of {gpsFilteringDuplicateLocationMinimum} to be filtered.");
                        }
                    }
                    else
                    {
                        // Because we have exceeded the minimum gps drift range, we've lost the filter
                        // and should resume normal gps tracking.
                        gpsFilterCount = 0;
                        // Leaving the range resets fully, so the next small step sets a new anchor
                        // and the count starts over.
                        gpsFilteringPosition = null;

                        if (IsImprovedGpsFilteringEngaged)
                        {
                            IsImprovedGpsFilteringEngaged = false;
                            this.Log().Debug("Improved GPS Filtering stopping.");
                        }
                    }
                }
            }
            else
            {
                // We moved outside the minimum threshold, filtering disengaged.
                gpsFilterCount = 0;
                gpsFilteringPosition = null;

                if (IsImprovedGpsFilteringEngaged)
                {
                    IsImprovedGpsFilteringEngaged = false;
                    this.Log().Debug("Improved GPS Filtering stopping.");
                }
            }

            return includeUpdate;
        }
    }
}
