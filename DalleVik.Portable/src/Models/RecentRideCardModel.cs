/*
 * Shows the signed-in user's most recent ride on the home page while a vehicle is selected.
 * InitializeAsync loads the selection and the ride, computes visibility and title, then subscribes
 * to ride and selection changes. Authentication messages arrive from the event hub from
 * construction on. A ride change reloads the ride and clears the loading flag, while a selection
 * change only re-evaluates visibility and title. While loading, the card stays visible.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Models
{
    public class RecentRideCardModel : BindableBase, IHomePageCard, IInitializeAsync
    {
        public const int OrderIndexDefault = 6;
        private readonly IEventHub eventHub;
        private readonly IRideService rideService;
        private readonly IAuthenticationService authenticationService;
        private readonly IGarageService garageService;
        private readonly IMainMapController mapController;
        private readonly object authenticationStateChangedMessageSubscription;
        private ICommand tappedCommand;
        private RideRecording rideRecording;
        private IGarageable selectedGarageMember;
        private string titleText;
        /// <summary>
        /// Starts visible, so the card shows until InitializeAsync or an event first evaluates it.
        /// </summary>
        private bool isVisible = true;
        private bool isLoading;
        private int orderIndex = OrderIndexDefault;

        public RideRecording RideRecording
        {
            get => rideRecording;
            set
            {
                if (Equals(rideRecording, value))
                {
                    return;
                }

                // Distance, icon, image and command readers are derived from the ride and are
                // refreshed here. TitleText is stored separately and only changes through
                // SetTitleText.
                rideRecording = value;
                this.RaisePropertyChanged(nameof(RideDistance));
                this.RaisePropertyChanged(nameof(Icon));
                this.RaisePropertyChanged(nameof(CardImage));
                this.RaisePropertyChanged(nameof(TappedCommand));
                this.RaisePropertyChanged(nameof(TitleText));
                this.RaisePropertyChanged();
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
                this.RaisePropertyChanged();
            }
        }

        public string RideDistance => RideRecording == null
            ? null
            : UserUnitsConverter.NumberAndUnits(RideRecording.TotalLengthMeters, UserUnits.MiKm, "F0");

        public string Icon => RideRecording == null ? null : "IconTrack.png";

        public string TitleText
        {
            get => titleText;
            set
            {
                if (string.Equals(titleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                titleText = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null when there is no ride, no snapshots, or no majority snapshot.
        /// </summary>
        public string CardImage => RideRecording == null
            ? null
            : RideRecording.Snapshots?.GetMajoritySnapshotByMapType()?.Url;

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value)
                {
                    return;
                }

                isVisible = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value)
                {
                    return;
                }

                isLoading = value;
                // Raised with IsLoading because OnTapped checks the loading flag.
                this.RaisePropertyChanged(nameof(TappedCommand));
                this.RaisePropertyChanged();
            }
        }

        public int OrderIndex
        {
            get => orderIndex;
            set
            {
                if (orderIndex == value)
                {
                    return;
                }

                orderIndex = value;
                this.RaisePropertyChanged();
            }
        }

        public ICommand TappedCommand => tappedCommand ?? (tappedCommand = new CommandEx(OnTapped));

        public RecentRideCardModel(
            IEventHub eventHub,
            IRideService rideService,
            IAuthenticationService authenticationService,
            IGarageService garageService,
            IMainMapController mapController)
        {
            this.eventHub = eventHub;
            this.rideService = rideService;
            this.authenticationService = authenticationService;
            this.garageService = garageService;
            this.mapController = mapController;

            // IsLoading becomes true only for the Authenticated state and false for any other.
            // Visibility is then recomputed, and a loading card is shown whatever the selection.
            authenticationStateChangedMessageSubscription = eventHub.SubscribeOnUiThread(
                (AuthenticationStateChangedMessage msg) =>
                {
                    var isAuthenticating =
                        msg.NewAuthenticationState == AuthenticationState.Authenticated;

                    IsLoading = isAuthenticating;
                    IsVisible = GetIsVisible();
                });
        }

        public async Task InitializeAsync()
        {
            SelectedGarageMember = garageService.SelectedGarageMember;
            // The ride is loaded before visibility and title because both read RideRecording. The
            // handlers are attached only afterwards, so changes during this load are not handled.
            RideRecording = await GetRecentRideRecordingAsync();
            IsVisible = GetIsVisible();
            SetTitleText();
            rideService.RidesChanged += RideService_RidesChanged;
            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
        }

        private void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            // A selection change keeps the current ride; only visibility and title are
            // re-evaluated.
            SelectedGarageMember = e;
            IsVisible = GetIsVisible();
            SetTitleText();
        }

        /// <summary>
        /// Async void handler. The ride is reloaded first, and this is where the loading flag set
        /// by an Authenticated message is cleared.
        /// </summary>
        private async void RideService_RidesChanged(object sender, EventArgs e)
        {
            RideRecording = await GetRecentRideRecordingAsync();
            IsVisible = GetIsVisible();
            IsLoading = false;
            SetTitleText();
        }

        private void SetTitleText()
        {
            // Null without a ride; otherwise the ride's name when it is not empty, or else
            // RideOnText formatted with the creation date in short form with a two-digit year. A
            // null date formats as an empty argument.
            TitleText = RideRecording == null
                ? null
                : !string.IsNullOrEmpty(RideRecording.Name)
                    ? RideRecording.Name
                    : string.Format(StringResources.RideOnText, RideRecording.CreationDate?.ToShortDateFormatWithTwoDigitYear());
        }

        /// <summary>
        /// Returns null when the user is not authenticated, when no recent ride comes back, or when
        /// the request throws, since every exception is swallowed. Only one ride is requested.
        /// </summary>
        private async Task<RideRecording> GetRecentRideRecordingAsync()
        {
            RideRecording recentRide = null;
            try
            {
                if (authenticationService.IsUserAuthenticated)
                {
                    var recents = await rideService.GetRecentRides(1, true);
                    recentRide = recents?.FirstOrDefault();
                }
            }
            catch
            {
            }

            return recentRide;
        }

        private void OnTapped()
        {
            if (!IsLoading || RideRecording != null)
            {
                mapController.SelectOnMap(RideRecording);
            }
        }

        private bool GetIsVisible()
        {
            // Loading wins over every other check. Otherwise the member must be a Vehicle and a
            // ride must exist; for example, selected equipment with a ride hides the card, and so
            // does a vehicle with no ride.
            if (IsLoading)
            {
                return true;
            }

            if (SelectedGarageMember == null)
            {
                return false;
            }

            if (!(SelectedGarageMember is Vehicle)) //Do not show on anything but vehicle
            {
                return false;
            }

            if (RideRecording == null)
            {
                return false;
            }

            return true;
        }
    }
}
