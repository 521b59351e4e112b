/*
 * Simulates nearby riders circling the real rider's position, one list per tracker iteration. The
 * first call seeds seven riders, and later calls reuse the previous list and update its items in
 * place, so handles and colours persist. Each angle comes from the synchronized clock, so
 * positions depend only on time and not on how often the method runs. The rider at index 3 reports
 * only intermittently.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using Splat;

namespace DalleVik.Portable.Services
{
    public class FakeAnonymousAndSpottyTrackerServiceClient : FakeTrackerServiceClientBase
    {
        Random random = new Random();

        protected override List<GroupRideStatus> GenerateNextTrackerIteration(GroupRideStatus rider, List<GroupRideStatus> previousNearby)
        {
            List<GroupRideStatus> groupRideStatuses = new List<GroupRideStatus>();
            var riderPosition = new Position(rider.GeoCoordinate.Latitude, rider.GeoCoordinate.Longitude);
            if (previousNearby.Count == 0)
            {
                var testRider0 = new GroupRideStatus
                {
                    Email = "alpharider@sample.example",
                    Handle = "Alpha",
                    Color = EntityColor.Red
                };
                groupRideStatuses.Add(testRider0);

                var testRider1 = new GroupRideStatus
                {
                    Email = "bravorider@sample.example",
                    Handle = "Bravo",
                    Color = EntityColor.Green
                };
                groupRideStatuses.Add(testRider1);

                var testRider2 = new GroupRideStatus
                {
                    Email = "charlierider@sample.example",
                    Handle = "Charlie",
                    Color = EntityColor.Blue
                };
                groupRideStatuses.Add(testRider2);

                var testRider3 = new GroupRideStatus
                {
                    Email = "deltarider@sample.example",
                    Handle = "Delta",
                    Color = EntityColor.Orange
                };
                groupRideStatuses.Add(testRider3);

                var testRider4 = new GroupRideStatus
                {
                    Email = "echorider@sample.example",
                    Handle = "Echo",
                    Color = EntityColor.Brown
                };
                groupRideStatuses.Add(testRider4);

                var testRider5 = new GroupRideStatus
                {
                    Email = "foxtrotrider@sample.example",
                    Handle = "Foxtrot",
                    Color = EntityColor.Purple
                };
                groupRideStatuses.Add(testRider5);


                // Seeded with a null Color, unlike the six before it.
                var testRider6 = new GroupRideStatus
                {
                    Email = "zulutrider@sample.example",
                    Handle = "Zulu",
                    Color = null
                };
                groupRideStatuses.Add(testRider6);
            }
            else
            {
                groupRideStatuses = previousNearby;
            }

            var riderCount = groupRideStatuses.Count;

            var trackingDistance = Distance.InFeet(800);
            var ridingSpeed   = Speed.InMilesPerHour(25);

            // Seconds for one lap of an 800 ft radius at 25 mph, about 243.8 m × 2π ÷ 11.18 m/s ≈
            // 137 s. Riders are placed on a 500 ft radius below, so this value only sets the
            // animation rate.
            var revolutionTime = trackingDistance.Meters*2*Math.PI/ridingSpeed.MetersPerSecond;

            var timeSinceYear2016 = SyncTime.UtcNow.Subtract(new DateTime(2016,1,1)).TotalSeconds;
            // Degrees travelled since the fixed epoch, a full 360 per revolution time; the epoch
            // only anchors the phase.
            var timeForAnimation =  timeSinceYear2016 * 360 / revolutionTime;

            for (int i = 0; i < riderCount; i++)
            {
                // Once index 3 has a timestamp, random.Next(0, 10) >= 3 skips it 7 times in 10,
                // leaving its position and LocationTimestamp stale.
                if (i == 3 && groupRideStatuses[3].LocationTimestamp != null && random.Next(0, 10) >= 3)
                {
                    continue;
                }
                // Spreads riders over a 400-unit cycle, so seven riders get offsets 0, about 57.1,
                // 114.3 and so on. Values past 360 form a 40-unit pause, about 15 s of each ≈152 s
                // cycle, with the rider at angle 0 and zero speed.
                var offset = (double)i * 400 / riderCount;
                var animationAngle = (timeForAnimation + offset) % 400;
                // let's have some pause
                if (animationAngle > 360)
                {
                    animationAngle = 0;
                    groupRideStatuses[i].Speed = Speed.InKilometersPerHour(0);
                }
                else
                {
                    groupRideStatuses[i].Speed = ridingSpeed;
                }

                groupRideStatuses[i].GeoCoordinate = new GeoCoordinate(riderPosition.Destination(Distance.InFeet(500), animationAngle));
                // Heading is the bearing plus 90 degrees, perpendicular to the radius from the
                // real rider.
                groupRideStatuses[i].Heading = Angle.InDegrees(
                    (float)(Angle.Reduce(animationAngle + 90f))
                );
                groupRideStatuses[i].LocationTimestamp = SyncTime.UtcNow;
            }

            return groupRideStatuses;
        }
    }
}
