/*
 * Simulates nearby riders holding a formation around the real rider, recomputed from that rider's
 * position, heading and speed on every iteration. The first call seeds four riders, and later
 * calls reuse the previous list and update it in place. Spacing and one angular offset come from
 * FakeTrackerInfo, which is repopulated each time. The last rider is moved only occasionally, so
 * its report often looks stale.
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
    public class FakeDiamondFormationTrackerServiceClient : FakeTrackerServiceClientBase
    {
        Random random = new Random();

        protected override List<GroupRideStatus> GenerateNextTrackerIteration(GroupRideStatus rider, List<GroupRideStatus> previousNearby)
        {
            List<GroupRideStatus> groupRideStatuses = new List<GroupRideStatus>();
            var riderPosition = new Position(rider.GeoCoordinate.Latitude, rider.GeoCoordinate.Longitude);

            // Stores the rider's heading so every placement below uses the same value.
            LastHeading = rider.Heading;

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
            }
            else
            {
                groupRideStatuses = previousNearby;
            }

            FakeTrackerInfo.PopulateWithGeneratedData();
            // Index 0 goes Distance feet out along the heading minus HeadingVariation, straight
            // ahead when the variation is zero. The three near riders copy the rider's speed and
            // heading, so they move with it.
            var updatedBottomCoordinate = new GeoCoordinate(riderPosition.Destination(Distance.InFeet(FakeTrackerInfo.Distance), Angle.Reduce(LastHeading.Degrees - FakeTrackerInfo.HeadingVariation)));
            groupRideStatuses[0].GeoCoordinate = updatedBottomCoordinate;
            groupRideStatuses[0].Speed = rider.Speed;
            groupRideStatuses[0].Heading = LastHeading;
            groupRideStatuses[0].LocationTimestamp = SyncTime.UtcNow;


            // Bearings of heading ∓90 put indexes 1 and 2 on either side; for example, heading 30
            // gives -60 and 120 before Angle.Reduce wraps them.
            var updatedLeftCornerCoordinate = new GeoCoordinate(riderPosition.Destination(Distance.InFeet(FakeTrackerInfo.Distance), Angle.Reduce(LastHeading.Degrees - 90)));
            groupRideStatuses[1].GeoCoordinate = updatedLeftCornerCoordinate;
            groupRideStatuses[1].Speed = rider.Speed;
            groupRideStatuses[1].Heading = LastHeading;
            groupRideStatuses[1].LocationTimestamp = SyncTime.UtcNow;


            var updatedRightCornerCoordinate = new GeoCoordinate(riderPosition.Destination(Distance.InFeet(FakeTrackerInfo.Distance), Angle.Reduce(LastHeading.Degrees + 90)));
            groupRideStatuses[2].GeoCoordinate = updatedRightCornerCoordinate;
            groupRideStatuses[2].Speed = rider.Speed;
            groupRideStatuses[2].Heading = LastHeading;
            groupRideStatuses[2].LocationTimestamp = SyncTime.UtcNow;

            // Index 3 is moved 3 × Distance out at heading + 180 when random.Next(0, 10) gives 0
            // to 2, which is 3 times in 10, or when it has never been timed.
            if (random.Next(0, 10) < 3 || groupRideStatuses[3].LocationTimestamp == null)
            {
                var updatedTopCoordinate = new GeoCoordinate(riderPosition.Destination(3 * Distance.InFeet(FakeTrackerInfo.Distance), Angle.Reduce(LastHeading.Degrees + 180)));
                groupRideStatuses[3].GeoCoordinate = updatedTopCoordinate;
                groupRideStatuses[3].Speed = rider.Speed;
                groupRideStatuses[3].Heading = LastHeading;
                groupRideStatuses[3].LocationTimestamp = SyncTime.UtcNow;
            }
            else
            {
                // Backdating the timestamp by 20 seconds makes this rider look stale without
                // moving it.
                groupRideStatuses[3].LocationTimestamp = SyncTime.UtcNow.AddSeconds(-20);
            }

            return groupRideStatuses;
        }
    }


}
