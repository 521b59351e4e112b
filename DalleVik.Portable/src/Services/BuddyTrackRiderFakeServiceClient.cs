/*
 * Stands in for the rider-tracking service entirely in memory, with no network calls. Put stores
 * the supplied rider as the latest state and attaches four invented nearby riders. They are placed
 * 200 feet from the rider: ahead, to either side and behind, relative to the last known heading.
 * Get returns whatever Put last stored, and Delete does nothing. The stored rider, last heading
 * and random generator persist between calls, so each Put moves the same four riders rather than
 * creating new ones.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Services
{
    public class BuddyTrackRiderFakeServiceClient : IBuddyTrackRiderServiceClient, IEnableLogger
    {
        /// <summary>
        /// The latest state, returned by both Get and Put; its NearbyRiders list is handed to the
        /// next Put for reuse.
        /// </summary>
        BuddyTrackRiderDto lastInfoSupplied = new BuddyTrackRiderDto();
        /// <summary>
        /// Kept across calls so that a Put without a heading reuses the previous one; starts at 0.
        /// </summary>
        double lastHeading = 0;
        Random random = new Random();

        public BuddyTrackRiderFakeServiceClient()
        {
        }

        public async Task<BuddyTrackRiderDto> Get(int radiusSearchMeters, CancellationTokenSource tokenSource = null)
        {
            // Awaiting a zero delay gives the async method an await; the returned task finishes
            // without real work.
            await Task.Delay(0);
            return (lastInfoSupplied);
        }

        public async Task<BuddyTrackRiderDto> Put(BuddyTrackRiderDto rider, int radiusSearchMeters = 0, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            // Neighbors are generated from the stored list before lastInfoSupplied is replaced,
            // since the old list is unreachable afterwards. The caller's rider object becomes the
            // stored one and has its NearbyRiders overwritten.
            var nearby = GenerateNearby(rider, lastInfoSupplied.NearbyRiders);
            lastInfoSupplied = rider;
            lastInfoSupplied.NearbyRiders = nearby;
            return (lastInfoSupplied);
        }

        public async Task Delete(CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
        }

        List<BuddyTrackRiderDto> GenerateNearby(BuddyTrackRiderDto rider, List<BuddyTrackRiderDto> previousNearby)
        {
            var nearby = new List<BuddyTrackRiderDto>();
            var refPosition = new Position(rider.Location.Latitude, rider.Location.Longitude);
            if(rider.Heading.HasValue)
            {
                lastHeading = rider.Heading.Value;
            }
            // Only a Put with an empty previous list creates the four riders. Later calls move the
            // same objects, which the fixed indexes 0 to 3 below depend on.
            if(previousNearby.Count == 0)
            {
                var rider1 = new BuddyTrackRiderDto()
                {
                    Name = "Alpha AlbeTia",
                    Email = "alpharider@buddytrack.example",
                    Handle = "Alpha",
                    Color = BuddyProfileColor.Red
                };
                nearby.Add(rider1);
                var rider2 = new BuddyTrackRiderDto()
                {
                    Name = "Bravo AlbeTia",
                    Email = "bravorider@buddytrack.example",
                    Handle = "Bravo",
                    Color = BuddyProfileColor.Green
                };
                nearby.Add(rider2);
                var rider3 = new BuddyTrackRiderDto()
                {
                    Name = "Charlie AlbeTia",
                    Email = "charlierider@buddytrack.example",
                    Handle = "Charlie",
                    Color = BuddyProfileColor.Blue
                };
                nearby.Add(rider3);
                var rider4 = new BuddyTrackRiderDto()
                {
                    Name = "Delta AlbeTia",
                    Email = "deltarider@buddytrack.example",
                    Handle = "Delta",
                    Color = BuddyProfileColor.Orange
                };
                nearby.Add(rider4);

            }
            else
            {
                nearby = previousNearby;
            }

            // Each neighbor copies the rider's speed and heading so they appear to travel
            // together. Example: a heading of 90 gives bearings 90, 0, 180 and 270 for riders 0 to
            // 3.
            var destPosition1 = new GeoCoordinate(refPosition.Destination(Distance.InFeet(200), lastHeading));
            nearby[0].Location = destPosition1;
            nearby[0].Speed = (rider.Speed);
            nearby[0].Heading = lastHeading;
            nearby[0].LocationTimestamp = DateTime.UtcNow;
            var destPosition2 = new GeoCoordinate(refPosition.Destination(Distance.InFeet(200), Angle.Reduce(lastHeading - 90)));
            nearby[1].Location = destPosition2;
            nearby[1].Speed = (rider.Speed);
            nearby[1].Heading = lastHeading;
            nearby[1].LocationTimestamp = DateTime.UtcNow;
            var destPosition3 = new GeoCoordinate(refPosition.Destination(Distance.InFeet(200), Angle.Reduce(lastHeading + 90)));
            nearby[2].Location = destPosition3;
            nearby[2].Speed = (rider.Speed);
            nearby[2].Heading = lastHeading;
            nearby[2].LocationTimestamp = DateTime.UtcNow;
            // Next(0, 10) returns 0 to 9, so values 0 to 2 move rider 3 on about 30% of calls and
            // it lags behind otherwise. The timestamp check forces a placement on the first call,
            // when it has none yet.
            if(random.Next(0, 10) < 3 || !nearby[3].LocationTimestamp.HasValue)
            {
                var destPosition4 = new GeoCoordinate(refPosition.Destination(Distance.InFeet(200), Angle.Reduce(lastHeading + 180)));
                nearby[3].Location = destPosition4;
                nearby[3].Speed = (rider.Speed);
                nearby[3].Heading = lastHeading;
                nearby[3].LocationTimestamp = DateTime.UtcNow;
            }

            return (nearby);
        }
    }
}
