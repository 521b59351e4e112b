/*
 * Acts as a tracker client that never contacts a server. Put stores the supplied rider as the
 * latest status and attaches a nearby-rider list built by the subclass from the previous list. Get
 * returns whatever Put last stored, and Delete does nothing. Task.Delay(0) only keeps the
 * signatures asynchronous. FakeBuddyInfo holds distance and heading-variation values tagged with
 * fake-data bounds and cycle lengths.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Units;
    using Splat;

    public abstract class FakeTrackerServiceClientBase : ITrackerServiceClient, IEnableLogger
    {
        /// <summary>
        /// Starts as an empty status, so Get before any Put returns this object, and the first Put
        /// passes its NearbyRiders to the generator as the previous list.
        /// </summary>
        private GroupRideStatus lastInfoSupplied = new GroupRideStatus();

        public FakeTrackerServiceClientBase()
        {
            this.LastHeading = Angle.InDegrees(0);
            this.FakeTrackerInfo = new FakeBuddyInfo();
        }

        protected Angle LastHeading { get; set; }

        protected FakeBuddyInfo FakeTrackerInfo { get; set; }

        public async Task<GroupRideStatus> Get(Distance radiusSearch, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            return this.lastInfoSupplied;
        }

        public async Task<GroupRideStatus> Put(GroupRideStatus rider, Distance radiusSearch = default, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
            // The next list must be generated from the old nearby riders before lastInfoSupplied
            // is replaced on the following line.
            var nextLocationInfo = this.GenerateNearby(rider, this.lastInfoSupplied.NearbyRiders);
            // The caller's own object is stored and then given NearbyRiders, so the rider passed
            // in is mutated and is what later Gets return.
            this.lastInfoSupplied = rider;
            this.lastInfoSupplied.NearbyRiders = nextLocationInfo;
            return this.lastInfoSupplied;
        }

        public async Task Delete(CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// Receives the previous nearby list and returns the next one; on the first call that list
        /// is whatever the initial empty status holds.
        /// </summary>
        protected abstract List<GroupRideStatus> GenerateNextTrackerIteration(GroupRideStatus rider, List<GroupRideStatus> previousNearby);

        private List<GroupRideStatus> GenerateNearby(GroupRideStatus rider, List<GroupRideStatus> previousNearby)
        {
            return this.GenerateNextTrackerIteration(rider, this.lastInfoSupplied.NearbyRiders);
        }

        /// <summary>
        /// A model whose setters mark IsChanged and raise PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        protected class FakeBuddyInfo : ModelBase
        {
            private double distance;
            private double headingVariation;

            [ModelMetaData("Distance", FakeDataLowerBound = 200, FakeDataUpperBound = 1000, FakeDataSecondsPerCycle = 40)]
            public double Distance
            {
                get
                {
                    return this.distance;
                }

                set
                {
                    // This is an exact double comparison, so assigning the same value neither
                    // flags a change nor notifies.
                    if (this.distance != value)
                    {
                        this.distance = value;
                        this.IsChanged = true;
                        this.RaisePropertyChanged(nameof(Distance));
                    }
                }
            }

            [ModelMetaData("HeadingVariation", FakeDataLowerBound = -45, FakeDataUpperBound = 45, FakeDataSecondsPerCycle = 25)]
            public double HeadingVariation
            {
                get
                {
                    return this.headingVariation;
                }

                set
                {
                    if (this.headingVariation != value)
                    {
                        this.headingVariation = value;
                        this.IsChanged = true;
                        this.RaisePropertyChanged(nameof(HeadingVariation));
                    }
                }
            }
        }
    }
}
