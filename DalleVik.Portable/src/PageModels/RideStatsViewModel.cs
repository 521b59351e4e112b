/*
 * Exposes totals over the ride service's recordings for a stats view: the ride count, the summed
 * active distance and time, and their formatted strings. Every total is computed on read from
 * RideCollection, so the model only has to raise change notifications. It raises them when the
 * collection is replaced or its contents change, and when the metric setting changes, which
 * refreshes only the distance-related names. When the user is no longer authenticated, the
 * collection is cleared.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class RideStatsViewModel : ViewModelBase
    {
        readonly IRideService rideService;
        readonly IEventHub eventHub;
        ObservableCollection<RideRecording> rideCollection;
        bool shouldUseSystemFont;

        public RideStatsViewModel(IRideService rideService, IEventHub eventHub)
        {
            this.rideService = rideService;
            this.eventHub = eventHub;

            ShouldUseSystemFont = true;

            // This is the service's own collection instance, not a copy, so edits made by the
            // service and the Clear below act on the same list.
            RideCollection = rideService.RideRecordings;
            // Attached after assignment so that any add, remove or clear refreshes every derived
            // total through RideCollectionChanged.
            RideCollection.CollectionChanged += RideCollectionChanged;

            this.eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(msg =>
                {
                    RaisePropertyChanged("RideDistance");
                    RaisePropertyChanged("RideDistanceAsString");
                    RaisePropertyChanged("LargestCharacterCount");
                }
            );

            this.eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(msg =>
            {
                if (msg.NewAuthenticationState != AuthenticationState.Authenticated)
                {
                    // Clearing raises CollectionChanged, so the totals drop to zero through the
                    // handler, and the service's collection is emptied too.
                    RideCollection.Clear();
                }
            }
);
        }

        public ObservableCollection<RideRecording> RideCollection
        {
            get { return rideCollection; }
            private set
            {
                // Assigning the same instance raises nothing. A different collection re-announces
                // every derived property and the collection itself.
                if (Equals(RideCollection, value))
                    return;

                rideCollection = value;

                RaisePropertyChanged("RideCount");
                RaisePropertyChanged("RideDistance");
                RaisePropertyChanged("RideDistanceAsString");
                RaisePropertyChanged("LargestCharacterCount");
                RaisePropertyChanged("RideTimeFormatted");
                RaisePropertyChanged("HasOnlyZeroTimeRides");
                RaisePropertyChanged("RideTimeSpan");
                RaisePropertyChanged("RideCollection");
            }
        }

        public int LargestCharacterCount
        {
            get
            {
                // Commas are removed before counting, so "1,234" counts as 4 characters. The
                // longer of the distance and time strings sets the result.
                var rideDistanceCharacterCount = RideDistanceAsString.Replace(",", string.Empty);
                var rideTimeCharacterCount = RideTimeFormatted.Replace(",", string.Empty);

                return Math.Max(rideDistanceCharacterCount.Length, rideTimeCharacterCount.Length);
            }
        }

        public int RideCount => RideCollection.Count();

        public Distance RideDistance => Distance.InMeters(RideCollection.Sum(r => r.ActiveLength.Meters));

        public string RideDistanceAsString => RideStatsHelper.GetDistanceNumberFormatted(RideDistance, "N0");

        /// <summary>
        /// Shows "--" only when there are rides whose total time is zero. With no rides at all,
        /// zero hours is formatted instead.
        /// </summary>
        public string RideTimeFormatted => RideTimeSpan == TimeSpan.Zero && RideCollection.Count > 0 ? "--" : RideStatsHelper.GetTimeHours(RideTimeSpan).ToString("N0");

        /// <summary>
        /// Seconds are summed as a double and then truncated to int, so fractions are dropped: 90.7
        /// s plus 30.5 s gives 121.2, which becomes 121 s.
        /// </summary>
        public TimeSpan RideTimeSpan => new TimeSpan(0, 0, (int) RideCollection.Sum(r => r.ActiveLengthTime.TotalSeconds));

        /// <summary>
        /// True whenever RideTimeFormatted is anything other than "--", including when there are no
        /// rides.
        /// </summary>
        public bool HasOnlyZeroTimeRides => RideTimeFormatted != "--";

        public bool ShouldUseSystemFont
        {
            get { return shouldUseSystemFont; }

            set
            {
                if (shouldUseSystemFont == value)
                {
                    return;
                }

                shouldUseSystemFont = value;
                RaisePropertyChanged("ShouldUseSystemFont");
            }
        }

        void RideCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("RideCount");
            RaisePropertyChanged("RideDistance");
            RaisePropertyChanged("RideDistanceAsString");
            RaisePropertyChanged("LargestCharacterCount");
            RaisePropertyChanged("RideTimeFormatted");
            RaisePropertyChanged("HasOnlyZeroTimeRides");
            RaisePropertyChanged("RideTimeSpan");
        }
    }
}
