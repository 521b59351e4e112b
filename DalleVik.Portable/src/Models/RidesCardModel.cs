/*
 * Backs a home-page card that summarizes the user's recorded rides: their count, total active
 * duration and total distance. InitializeAsync loads the rides and records the garage selection,
 * then subscribes to ride and selection changes. Event-hub messages toggle the loading flag on
 * sign-in and refresh the distance text when the unit setting changes. Tapping the card opens the
 * ride-recordings tab. The card is hidden while the selected garage member is something other than
 * a Vehicle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class RidesCardModel : BindableBase, IHomePageCard
    {
        public const int OrderIndexDefault = 5;

        private readonly IEventHub eventHub;
        private readonly IRideService rideService;
        private readonly IAuthenticationService authenticationService;
        private readonly IGarageService garageService;

        private ICommand tappedCommand;

        /// <summary>
        /// Subscription handles returned by the event hub for the two constructor subscriptions.
        /// </summary>
        private object authenticationStateChangedMessageSubscription;
        private object userUnitsChangeMessageSubscription;

        private IEnumerable<RideRecording> rides;
        private IGarageable selectedGarageMember;
        /// <summary>
        /// Starts true, so the card is shown before InitializeAsync evaluates the selection.
        /// </summary>
        private bool isVisible = true;
        private int orderIndex = OrderIndexDefault;

        public RidesCardModel(IEventHub eventHub,
                              IRideService rideService,
                              IAuthenticationService authenticationService,
                              IGarageService garageService)
        {
            this.eventHub = eventHub;
            this.rideService = rideService;
            this.authenticationService = authenticationService;
            this.garageService = garageService;

            authenticationStateChangedMessageSubscription = eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(msg =>
            {
                // Signing in marks the card as loading; RideService_RidesChanged clears the flag
                // once the new rides arrive. Any other state sets it to false.
                var isAuthenticated = msg.NewAuthenticationState == AuthenticationState.Authenticated;
                IsLoading = isAuthenticated;
            });

            // Only the distance figures depend on the unit setting, so those two are the only
            // properties re-raised.
            userUnitsChangeMessageSubscription = eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(msg =>
            {
                RaisePropertyChanged(nameof(Distance));
                RaisePropertyChanged(nameof(DistanceUnits));
            });
        }

        public async Task InitializeAsync()
        {
            SelectedGarageMember = garageService.SelectedGarageMember;
            Rides = await GetCurrentRideRecordings();
            IsVisible = GetIsVisible();
            rideService.RidesChanged += RideService_RidesChanged;
            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
        }

        private void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            SelectedGarageMember = e;
            IsVisible = GetIsVisible();
        }

        private async void RideService_RidesChanged(object sender, EventArgs e)
        {
            Rides = await GetCurrentRideRecordings();
            IsLoading = false;
        }

        /// <summary>
        /// Never returns null. It returns an empty sequence when the user is not authenticated,
        /// when the ride service throws, or when the service returns null.
        /// </summary>
        private async Task<IEnumerable<RideRecording>> GetCurrentRideRecordings()
        {
            IEnumerable<RideRecording> rides = Enumerable.Empty<RideRecording>();
            try
            {
                if (authenticationService.IsUserAuthenticated)
                {
                    rides = await rideService.Get(false, false, false);
                }
            }
            catch
            {
            }
            return rides ?? Enumerable.Empty<RideRecording>();
        }

        public IEnumerable<RideRecording> Rides
        {
            get => rides;
            set
            {
                if (Equals(Rides, value))
                {
                    return;
                }

                // Raises the derived totals as well as Rides itself, since RidesCount, Duration
                // and Distance are computed from this sequence on each read.
                rides = value;
                RaisePropertyChanged(nameof(RidesCount));
                RaisePropertyChanged(nameof(Duration));
                RaisePropertyChanged(nameof(Distance));
                RaisePropertyChanged(nameof(Rides));
            }
        }

        public IGarageable SelectedGarageMember
        {
            get => selectedGarageMember;
            set
            {
                if (Equals(selectedGarageMember, value))
                {
                    return;
                }

                selectedGarageMember = value;

                RaisePropertyChanged(nameof(SelectedGarageMember));
            }
        }

        /// <summary>
        /// Count() enumerates the sequence on every read; a null Rides gives 0.
        /// </summary>
        public int RidesCount => Rides?.Count() ?? 0;

        public double Duration
        {
            get
            {
                double hours = 0;
                double minutes = 0;
                // All active time is put into the seconds argument. TimeSpan normalizes it, so a
                // total of 5400 seconds becomes 1 hour 30 minutes before GetTimeHours formats it.
                double seconds = Rides?.Sum(r => r.ActiveLengthTime.TotalSeconds) ?? 0;

                return RideStatsHelper.GetTimeHours(new TimeSpan((int)hours, (int)minutes, (int)seconds));
            }
        }

        public string Distance
        {
            get
            {
                // Sums active lengths in meters. For example, rides of 1000 m and 500 m give 1500
                // m, which is wrapped as a Distance before formatting.
                var meters = Rides?.Sum(r => r.ActiveLength.Meters) ?? 0;

                return RideStatsHelper.GetDistanceNumberFormatted(Models.Units.Distance.InMeters(meters));
            }
        }

        public string DistanceUnits => UserUnitsConverter.Units(UserUnits.MiKm);

        public bool IsVisible
        {
            get => isVisible;
            set => SetProperty(ref isVisible, value);
        }

        private bool isLoading;

        public bool IsLoading
        {
            get => isLoading;
            set => SetProperty(ref isLoading, value);
        }

        public int OrderIndex
        {
            get => orderIndex;
            set => SetProperty(ref orderIndex, value);
        }

        public ICommand TappedCommand => tappedCommand ?? (tappedCommand = new CommandEx(OnTapped, "TappedCommand", "/Users/runner/work/1/s/Portable/Models/HomePageCards/RidesCardModel.cs", 51));

        private void OnTapped()
        {
            PageNavigationHelper.NavigateToRidesTab(eventHub, PageModels.RidesTabs.RideRecordings);
        }

        /// <summary>
        /// A null selection counts as visible; only a selected member that is not a Vehicle hides
        /// the card.
        /// </summary>
        private bool GetIsVisible()
        {
            if (SelectedGarageMember != null && !(SelectedGarageMember is Vehicle))
            {
                return false;
            }

            return true;
        }
    }
}
