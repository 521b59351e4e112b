/*
 * Drives the map drawer for a single dealer. OnNavigatedTo resolves the dealer from the parameter
 * (a Dealer object, or an id looked up in the repository) and closes the drawer when none is
 * found. For a signed-in user it then loads the rider profile to work out whether the dealer is a
 * favourite, and finally fills in today's opening hours. FavoriteCommand flips the favourite state
 * locally, saves the profile and rolls the change back if saving fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    public class DealerDrawerViewModel : TopDrawerViewModel
    {
        readonly IRepository<Dealer> dealerRepository;
        readonly IRideTypeService rideTypeService;
        readonly IRiderProfileServiceClient riderServiceClient;
        readonly IFeedbackService feedbackService;

        /// <summary>
        /// Captured at the start of each navigation; ProductLines uses it to pick which product
        /// lines to show.
        /// </summary>
        AppSku rideType;
        IMessagingService messagingService;
        public IMessagingService MessagingService
        {
            get => messagingService;

            private set
            {
                if (Equals(messagingService, value))
                {
                    return;
                }

                messagingService = value;
                RaisePropertyChanged(nameof(MessagingService));
            }
        }

        Dealer currentDealer = null;

        public Dealer CurrentDealer
        {
            get => currentDealer;

            set
            {
                if (Equals(currentDealer, value))
                {
                    return;
                }

                // Changing the dealer also notifies the properties that are computed from it, so
                // bindings for hours and product lines re-evaluate.
                currentDealer = value;
                RaisePropertyChanged(nameof(IsShowingTodayHours));
                RaisePropertyChanged(nameof(ProductLines));
                RaisePropertyChanged(nameof(TodaysHours));
                RaisePropertyChanged(nameof(CurrentDealer));
            }
        }

        RiderProfile riderProfile;
        public RiderProfile RiderProfile
        {
            get => riderProfile;
            set
            {
                if (Equals(riderProfile, value))
                {
                    return;
                }

                riderProfile = value;
                RaisePropertyChanged(nameof(RiderProfile));
            }
        }

        string todaysHours;
        public override string TodaysHours
        {
            get => todaysHours;
            set
            {
                if (string.Equals(todaysHours, value, StringComparison.Ordinal))
                {
                    return;
                }

                todaysHours = value;
                RaisePropertyChanged(nameof(TodaysHours));
            }
        }

        public bool IsShowingTodayHours =>
            CurrentDealer?.Hours != null && CurrentDealer.HasOperatingHours;

        /// <summary>
        /// Provides a simple way to tell if the app is an off-road app.
        /// </summary>
        /// <value>True if app is an off-road or snow sku, false otherwise.</value>
        public bool IsOffroad =>
            AppConfig.AppSku == AppSku.ORV || AppConfig.AppSku == AppSku.SNO;

        public string ProductLines =>
            CurrentDealer?.GetPrettyProductLinesFor(rideType);

        public CommandEx FavoriteCommand
        {
            get
            {
                // Each read returns a new command instance around ToggleFavoriteForDealer.
                return new CommandEx(async () => await ToggleFavoriteForDealer());
            }
        }

        bool isFavorited = false;
        public bool IsFavorited
        {
            get => isFavorited;
            private set
            {
                if (isFavorited == value)
                {
                    return;
                }

                isFavorited = value;
                RaisePropertyChanged(nameof(IsFavorited));
            }
        }

        public DealerDrawerViewModel(
            IThreadInvocationHelper threadHelper,
            IAuthenticationService authenticationService,
            IConfigurationService configurationService,
            IRepository<Dealer> dealerRepository,
            IUserDialogs dialogService,
            IRideTypeService rideTypeService,
            IRiderProfileServiceClient riderServiceClient,
            IExternalShareService shareService,
            IEventHub eventHub,
            ITopDrawerNavigationService topDrawerNavigationService,
            IFeatureService featureService,
            INavigationService navigationService,
            IFeedbackService feedbackService,
            IMessagingService messagingService)
            : base(authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
        {
            this.dealerRepository = dealerRepository;
            this.rideTypeService = rideTypeService;
            this.riderServiceClient = riderServiceClient;
            this.feedbackService = feedbackService;
            this.MessagingService = messagingService;
        }

        public override async Task OnNavigatedTo(object parameter)
        {
            rideType = rideTypeService.CurrentRideType;
            // Cleared first so a failed lookup cannot leave the previous dealer showing.
            CurrentDealer = null;

            if (parameter != null)
            {
                if (parameter is Dealer modelParameter)
                {
                    CurrentDealer = modelParameter;
                }
                else if (dealerRepository is DealerRepository repo)
                {
                    CurrentDealer = await repo.GetById(parameter.ToString());
                }
            }

            if (CurrentDealer == null)
            {
                CloseDrawerCommand.Execute(null);
                return;
            }

            // Signed-out users get no profile, no analytics tag and no favourite state, so
            // IsFavorited keeps its previous value.
            if (authenticationService.IsUserAuthenticated)
            {
                this.RiderProfile = await riderServiceClient.GetRiderProfile(false);
                if (CurrentDealer != null && RiderProfile != null)
                {
                    App.Localytics.TagEvent(AnalyticsEventTags.MapPage.TapDealer, new Dictionary<string, string>()
                {
                    { "Dealer ID", CurrentDealer.Id }
                });

                    // The dealer counts as a favourite when its Id is in the rider's preferred
                    // dealer list.
                    IsFavorited = RiderProfile.PreferredDealerIds.Contains(CurrentDealer.Id);
                }
            }

            SetTodaysHours();            
        }

        protected void SetTodaysHours()
        {
            if (CurrentDealer?.Hours != null && CurrentDealer.HasOperatingHours)
            {
                // Get today's hours from the HoursByDay dictionary (which maps hours to days)
                string today = DateTime.Now.DayOfWeek.ToString().Substring(0, 3).ToLowerInvariant();
                // The per-day map is built before the lookup that reads it.
                CurrentDealer.Hours.InitializeHoursByDay();
                DayHours todaysHours = CurrentDealer.Hours?.HoursByDay?[today];
                TodaysHours = todaysHours?.HoursDisplay;
            }
        }

        protected async override Task HandleDone()
        {
            // IsClosing is set before the feedback popup is awaited, and the base close handling
            // runs only after the popup call finishes.
            IsClosing = true;
            await feedbackService.TriggerPopup();
            await base.HandleDone();
        }

        async Task ToggleFavoriteForDealer()
        {
            if (CurrentDealer == null || RiderProfile == null)
            {
                return;
            }

            // The list and the flag are updated before the server call, so the UI reflects the
            // change immediately.
            if (IsFavorited)
            {
                RiderProfile.PreferredDealerIds.Remove(CurrentDealer.Id);
            }
            else
            {
                RiderProfile.PreferredDealerIds.Add(CurrentDealer.Id);
            }

            IsFavorited = !IsFavorited;

            try
            {
                await riderServiceClient.UpdateRiderProfile(RiderProfile);
            }
            catch (Exception)
            {
                // Any failure reverses both changes. For example, if the dealer was not a
                // favourite, its id was added and IsFavorited became true; on failure the id is
                // removed and the flag returns to false.
                if (IsFavorited)
                {
                    RiderProfile.PreferredDealerIds.Remove(CurrentDealer.Id);
                }
                else
                {
                    RiderProfile.PreferredDealerIds.Add(CurrentDealer.Id);
                }
                IsFavorited = !IsFavorited;
            }
        }
    }
}
