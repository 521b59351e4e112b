/*
 * Post-processes a ride recording while it is in progress, deriving min and max elevation from its
 * position details. Two static helpers pick out the resume events sorted by time and detect the
 * first point after each resume by consuming that sorted list in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;
using Splat;

using static DalleVik.Portable.Models.RideRecording;

namespace DalleVik.Portable.Services
{
    public class RideRecordingProcessor : IRideRecordingProcessor, IEnableLogger
    {
        // Most bikes cannot record to the second when they are stopped. Use this as a threshold for detecting a stop.
        private const double StoppedSpeedThreshold = 0.8;// 0.8 M/S = ~1.79 MPH

        private bool showDebugInfo;

        /// <summary>
        /// A null recording or null PositionDetails is ignored, leaving the recording untouched.
        /// </summary>
        public void ProcessInProgressRideRecording(RideRecording rideRecording)
        {
            if (rideRecording?.PositionDetails == null)
                return;
            ProcessElevations(rideRecording);
        }

        private static void ProcessElevations(RideRecording rideRecording)
        {
            // Elevations of 1 or below are skipped; e.g. 0, 12, 30 gives min 12 and max 30, and if
            // none exceed 1 the existing min and max are kept.
            var elevations = rideRecording.PositionDetails.Where(p => p.Elevation > 1).Select(p => p.Elevation);
            if(elevations != null && elevations.Any())
            {
                var minElevation = double.MaxValue;
                var maxElevation = double.MinValue;
                foreach (var elevation in elevations)
                {
                    minElevation = Math.Min(minElevation, elevation);
                    maxElevation = Math.Max(maxElevation, elevation);
                }

                rideRecording.MinElevation = minElevation;
                rideRecording.MaxElevation = maxElevation;
            }
        }

        /// <summary>
        /// Expects the list sorted by time and consumes its head: with a resume at t=100, points at
        /// t=95 and t=105 return true and remove that event, so the next call tests the following
        /// resume. A null previous time compares false, so it returns false.
        /// </summary>
        private static bool IsFirstPointAfterResume(IList<Tuple<RideEvent, DateTime>> sortedResumeEvents, DateTime? previousDateTime, DateTime? currentDateTime)
        {
            var nextResumeEvent = sortedResumeEvents?.FirstOrDefault();

            if(nextResumeEvent != null)
            {
                var resumeEventTimeStamp = nextResumeEvent.Item2;
                if(previousDateTime <= resumeEventTimeStamp && currentDateTime >= resumeEventTimeStamp)
                {
                    sortedResumeEvents.RemoveAt(0);
                    return true;
                }
            }

            return false;
        }

        private static IList<Tuple<RideEvent, DateTime>> GetResumeEvents(RideRecording rideRecording)
        {
            var rideEvents = rideRecording.RideEventTimestamps;
            if(rideEvents == null)
            {
                return null;
            }

            return rideEvents
                .Where(e => e.Item1 == RideEvent.Resume)
                .OrderBy(e => e.Item2)
                .ToList();
        }

    }

}
