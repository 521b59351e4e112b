/*
 * Simulates 50 buddies circling the current rider so the tracker can run without a server. On the
 * first call, when the previous nearby list is empty, it creates the buddies and assigns colors in
 * turn from the palette. Later calls reuse that list and move the same objects. Buddy i moves on a
 * circle of radius 100·(i+1) feet around the rider at 25 mph. Its bearing comes from the
 * wall-clock time since a fixed epoch, so positions change smoothly from call to call.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Units;

    public class FakeManyTrackerServiceClient : FakeTrackerServiceClientBase
    {
        private const int ManyBuddyCount = 50;

        protected override List<GroupRideStatus> GenerateNextTrackerIteration(GroupRideStatus rider, List<GroupRideStatus> previousNearby)
        {
            var generatedResult = new List<GroupRideStatus>();

            var riderCoordinate = new Position(rider.GeoCoordinate.Latitude, rider.GeoCoordinate.Longitude);
            var speed = Speed.InMilesPerHour(25);
            // Colors are assigned as colors[i % colors.Length]; with an 8-color palette, for
            // example, buddy 9 would reuse colors[1].
            var colors = EntityColorExtensions.GetColors().ToArray();

            if (previousNearby.Count == 0)
            {
                // initial request
                for (var i = 0; i < ManyBuddyCount; i++)
                {
                    var status = new GroupRideStatus
                    {
                        Email = i + "@buddy.example",
                        Handle = i.ToString(),
                        Color = colors[i % colors.Length],
                    };

                    generatedResult.Add(status);
                }

                FakeTrackerInfo.PopulateWithGeneratedData();
            }
            else
            {
                // The previous list's objects are updated in place below rather than copied.
                generatedResult = previousNearby;
            }

            for (var i = 0; i < generatedResult.Count; i++)
            {
                var status = generatedResult[i];
                // Buddy 0 circles at 100 ft and buddy 49 at 5000 ft.
                var distanceToRider = Distance.InFeet((100 * i) + 100);

                var circumference = distanceToRider.Meters * 2 * Math.PI;
                var metersPerSecond = speed.MetersPerSecond;
                var timeForCircumference = circumference / metersPerSecond;

                var secondPerCircle = timeForCircumference;
                // Bearing equals elapsed seconds times degrees per second. For buddy 0: 100 ft ≈
                // 30.48 m, circumference ≈ 191.5 m, and 25 mph ≈ 11.18 m/s, so one lap takes ≈
                // 17.1 s and the bearing advances ≈ 21° per second.
                var lastHeading = ((SyncTime.UtcNow.Subtract(new DateTime(2016, 1, 1))).TotalSeconds * (360 / secondPerCircle));

                status.GeoCoordinate = new GeoCoordinate(riderCoordinate.Destination(distanceToRider, lastHeading));
                status.Speed = speed;
                // Adding 90° points each buddy along its circle's tangent, in the direction its
                // bearing is increasing.
                status.Heading = Angle.InDegrees((float)Angle.Reduce(lastHeading + 90));
                status.LocationTimestamp = SyncTime.UtcNow;
            }

            return generatedResult;
        }
    }
}
