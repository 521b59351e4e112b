/*
 * Tracks the current group-ride leader and a trail of that leader's timed positions.
 * UpdateLeaderLineAndFilter appends new positions and drops any that are older than the history
 * window via FilterOldPositions. It then runs PacManFilter, which cuts away the part of the trail
 * that the current position has already reached. The field lastLeaderLineFilterPosition carries
 * state from one filter pass to the next, and GetLastLeaderUpdateTime falls back to it when the
 * trail is empty. SetNewLeader resets both the trail and that marker, but ClearLeader resets only
 * the trail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    public class GroupRideLeaderStatus
    {
        /// <summary>
        /// Age limit for trail points, also used as the offset for the fallback update time.
        /// </summary>
        private TimeSpan maxLeaderHistory;
        /// <summary>
        /// First point kept by the previous PacManFilter pass; the next pass starts its search from
        /// here.
        /// </summary>
        private TimedPosition lastLeaderLineFilterPosition;

        public GroupRideLeaderStatus(TimeSpan maxLeaderHistory)
        {
            this.maxLeaderHistory = maxLeaderHistory;
            this.LeaderLine = new List<TimedPosition>();
        }

        public bool HasValidLeader { get { return !string.IsNullOrEmpty(this.LeaderId); } }

        public string LeaderId { get; private set; }

        public List<TimedPosition> LeaderLine { get; private set; }

        public void SetNewLeader(string leaderGuid)
        {
            this.LeaderId = leaderGuid;
            this.LeaderLine.Clear();
            this.lastLeaderLineFilterPosition = null;
        }

        public void ClearLeader()
        {
            this.LeaderId = null;
            this.LeaderLine.Clear();
        }

        /// <summary>
        /// Returns a trimmed copy rather than changing the trail, except that it returns the trail
        /// itself when the position is null. It first cuts the list to start at the last point
        /// within 2 m of the marker. It then removes every point before the last one within 30 m of
        /// the given position.
        /// </summary>
        public List<TimedPosition> PacManFilter(TimedPosition position)
        {
            if (this.LeaderLine == null || position == null)
            {
                return this.LeaderLine;
            }

            var filteredFromItemToEnd = new List<TimedPosition>();
            if (this.lastLeaderLineFilterPosition != null)
            {
                var oldPositionIndex = this.LeaderLine.FindLastIndex(x => x.DistanceTo(this.lastLeaderLineFilterPosition).Meters < 2);
                // Index 0 and not-found (-1) both keep the whole list, so Skip applies only when
                // the marker lies past the first point.
                filteredFromItemToEnd = oldPositionIndex > 0 ? new List<TimedPosition>(this.LeaderLine.Skip(oldPositionIndex)) : new List<TimedPosition>(this.LeaderLine);
            }
            else
            {
                filteredFromItemToEnd = new List<TimedPosition>(this.LeaderLine);
            }

            // Only latitude and longitude are copied; the input's time plays no part in the match.
            var currentLocation = new TimedPosition();
            currentLocation.Latitude = position.Latitude;
            currentLocation.Longitude = position.Longitude;

            // The last match wins. For example, matches at indices 2 and 5 remove points 0 to 4,
            // and the old index 5 becomes the new head.
            var newLeaderIndex = filteredFromItemToEnd.FindLastIndex(x => x.DistanceTo(currentLocation).Meters < 30);
            // If no point is within 30 m, the index is -1 and nothing is removed.
            RemovePointsBeforeIndex(filteredFromItemToEnd, newLeaderIndex);

            // Update last position in case we removed the lastLeaderLineFilterPosition from leaderline or
            // if leader is on the move we update position to something new.
            if (filteredFromItemToEnd.Count > 0)
            {
                this.lastLeaderLineFilterPosition = filteredFromItemToEnd.First();
            }

            return filteredFromItemToEnd;
        }

        /// <summary>
        /// Keeps only points strictly newer than now minus the window. With a 10-minute window, a
        /// point exactly 10 minutes old is dropped.
        /// </summary>
        public IEnumerable<TimedPosition> FilterOldPositions()
        {
            var now = SyncTime.UtcNow;
            DateTime leaderLineCutoffTime = now - this.maxLeaderHistory;
            return this.LeaderLine.Where(position => position.Time > leaderLineCutoffTime).ToList();
        }

        /// <summary>
        /// Pruning runs only when at least one position was actually appended, so a batch made
        /// entirely of repeats leaves the trail untouched.
        /// </summary>
        public void UpdateLeaderLineAndFilter(IEnumerable<TimedPosition> positions, TimedPosition currentPosition)
        {
            if (this.LeaderLine == null)
            {
                return;
            }

            bool hasFilteredPositions = false;
            if (positions != null && positions.Count() > 0)
            {
                foreach (var position in positions)
                {
                    // Compares only against the newest trail point. A repeat of an older timestamp
                    // is still added, but an immediate repeat within the batch is caught because
                    // each add becomes the new last point.
                    if (!this.ContainsTimestamp(position))
                    {
                        this.LeaderLine.Add(position);
                        hasFilteredPositions = true;
                    }
                }
            }

            if (!hasFilteredPositions)
            {
                return;
            }

            // first remove any old positions
            this.LeaderLine = this.FilterOldPositions().ToList();

            // then pass through the pac man filter to prune the points against current position
            if (currentPosition != null)
            {
                // The trimmed copy replaces the trail, so the points cut away are gone for later
                // passes.
                this.LeaderLine = this.PacManFilter(currentPosition);
            }
        }

        public bool ContainsTimestamp(TimedPosition position)
        {
            if (position == null || this.LeaderLine == null || this.LeaderLine.Count == 0)
            {
                return false;
            }

            // Times must match to the exact tick to count as the same point.
            return this.LeaderLine.Last().Time.Ticks == position.Time.Ticks;
        }

        /// <summary>
        /// With no trail and no marker, returns now minus the window. With only a marker, it
        /// returns the marker's time. Otherwise it returns the newest trail point's time.
        /// </summary>
        public DateTime GetLastLeaderUpdateTime()
        {
            if (this.LeaderLine == null || (this.LeaderLine.Count() == 0 && this.lastLeaderLineFilterPosition == null))
            {
                return SyncTime.UtcNow - this.maxLeaderHistory;
            }
            else if (this.LeaderLine.Count() == 0 && this.lastLeaderLineFilterPosition != null)
            {
                return this.lastLeaderLineFilterPosition.Time;
            }

            return this.LeaderLine.Last().Time;
        }

        private static void RemovePointsBeforeIndex(List<TimedPosition> positions, int index)
        {
            if (positions == null)
            {
                return;
            }

            if (index < 0)
            {
                return;
            }

            // RemoveRange(0, index) removes index items and keeps the point at that index, so an
            // index of 0 removes nothing.
            positions.RemoveRange(0, index);
        }
    }
}
