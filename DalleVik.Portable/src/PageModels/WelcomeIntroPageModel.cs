/*
 * Drives the welcome tutorial carousel: on each navigation it builds the slides for the app SKU
 * and device idiom, and it inserts optional slides when feature flags are on. For signed-out users
 * it tracks whether the carousel is on the last slide. The constructor reads a stored preference
 * and then always sets it, so a user who is still authenticated on the very first launch is logged
 * out once. The login and sign-up commands run the commands inherited from LoginPageModel and then
 * navigate back through the navigation service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Welcome intro page model.
    /// </summary>
    public class WelcomeIntroPageModel : LoginPageModel
    {
        /// <summary>
        /// This preference records whether the first-launch logout check has already run. The
        /// constructor reads it before setting it to true.
        /// </summary>
        private const string IsForceLoggedOutPreferenceKey = "IsForceLoggedOutPreferenceKey";

        private readonly INavigationService navService;
        private readonly IXamarinEssentialsService xamarinEssentialsService;
        private readonly IFeatureService featureService;

        private bool isLoggedIn;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is logged in.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is logged in; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoggedIn
        {
            get => isLoggedIn;
            private set
            {
                if (isLoggedIn == value)
                {
                    return;
                }

                isLoggedIn = value;
                RaisePropertyChanged(nameof(IsLoggedIn));
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="WelcomeIntroPageModel"/> class.
        /// </summary>
        public WelcomeIntroPageModel(
            INavigationService navService,
            IEventHub eventHub,
            IAuthenticationService authenticationService,
            IXamarinEssentialsService xamarinEssentialsService,
            IFeatureService featureService)
            : base(authenticationService, eventHub)
        {
            this.navService = navService;
            this.xamarinEssentialsService = xamarinEssentialsService;
            this.featureService = featureService;

            // IsLoggedIn starts from the authentication state and is cleared below if the forced
            // logout runs.
            IsLoggedIn = AuthenticationService.IsUserAuthenticated;

            // check if user should be logged out (first install / reset scenario)
            var shouldForceLoggedOut = this.xamarinEssentialsService.PreferencesGet(IsForceLoggedOutPreferenceKey, false);
            // Example: after a reinstall with stored credentials, IsFirstLaunchEver is true, the
            // user is authenticated and the preference reads false, so Logout runs and IsLoggedIn
            // becomes false. The preference is then set to true, so later instances read true and
            // skip this block.
            if (this.xamarinEssentialsService.IsFirstLaunchEver &&
                AuthenticationService.IsUserAuthenticated &&
                !shouldForceLoggedOut)
            {
                // except when the user is logged in: this happens when the app is uninstalled and reinstalled
                // xamarinEssentialsService state gets reset but the xamarin.auth state doesn't so we should force a logout
                authenticationService.Logout(false, true, true);
                IsLoggedIn = false;
            }

            // The preference is set unconditionally, even when no logout was needed, so the check
            // runs at most once per stored preferences.
            this.xamarinEssentialsService.PreferencesSet(IsForceLoggedOutPreferenceKey, true);
        }

        /// <summary>
        /// Gets the skip tutorial command.
        /// </summary>
        /// <value>The skip tutorial command.</value>
        public CommandEx SkipCommand => new CommandEx(async () => { await GoBack(); });

        /// <summary>
        /// Gets the position changed command.
        /// </summary>
        /// <value>The position changed command.</value>
        public CommandEx PositionChanged => new CommandEx(EvaluatePagePos);

        /// <summary>
        /// Gets the tutorial login command.
        /// </summary>
        /// <value>The tutorial login command.</value>
        public CommandEx TutorialLoginCommand => new CommandEx(async () =>
        {
            // The inherited login command is awaited to completion before going back. Each read of
            // this property builds a new CommandEx.
            await LoginCommand.ExecuteAsync();
            await GoBack();
        });

        /// <summary>
        /// Gets the tutorial sign up command.
        /// </summary>
        /// <value>The tutorial sign up command.</value>
        public CommandEx TutorialSignUpCommand => new CommandEx(async () =>
        {
            // Sign up is awaited with a null parameter, and the page then navigates back whatever
            // the outcome.
            await SignUpCommand.ExecuteAsync(null);
            await GoBack();
        });

        private Tutorial currentItem;

        /// <summary>
        /// Gets the current selected item by the carousel.
        /// </summary>
        /// <value>The current item.</value>
        public Tutorial CurrentItem
        {
            get => currentItem;
            set
            {
                if (Equals(currentItem, value))
                {
                    return;
                }

                currentItem = value;

                // PositionChanged is raised as well. That property builds a new CommandEx on every
                // read, so a binding that re-reads it receives a fresh command.
                RaisePropertyChanged(nameof(PositionChanged));
                RaisePropertyChanged(nameof(CurrentItem));
            }
        }

        /// <summary>
        /// This is true only when a signed-out user is on the last slide. EvaluatePagePos sets it.
        /// </summary>
        private bool onSignInPage;

        /// <summary>
        /// Gets a value indicating whether this instance is on the signin page.
        /// </summary>
        /// <value><c>true</c> if this instance is on sign in page; otherwise, <c>false</c>.</value>
        public bool OnSignInPage
        {
            get => onSignInPage;
            set
            {
                if (onSignInPage == value)
                {
                    return;
                }

                onSignInPage = value;
                RaisePropertyChanged(nameof(OnSignInPage));
            }
        }

        private List<Tutorial> items;

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>The items.</value>
        public List<Tutorial> Items
        {
            get => items;
            set
            {
                // Replacing the list also raises PositionChanged, so bindings re-read the command
                // after each rebuild in OnNavigatingTo.
                if (Equals(Items, value))
                {
                    return;
                }

                items = value;
                RaisePropertyChanged(nameof(PositionChanged));
                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <inheritdoc />
        public override Task OnNavigatingTo(object parameter)
        {
            // IND gets its own slides, and every other SKU, SLG included, gets the ORVSNO set. The
            // list is rebuilt on every navigation to the page.
            if (AppConfig.AppSku == AppSku.IND)
            {
                Items = InitializeINDResources();
            }
            else
            {
                Items = InitializeORVSNOResources();
            }

            return base.OnNavigatingTo(parameter);
        }

        /// <summary>
        /// Initializes the resources specific to INDORVS sku.
        /// </summary>
        /// <returns>The indorvs resources.</returns>
        protected List<Tutorial> InitializeINDResources()
        {
            // The tablet and phone lists hold the same six slides with different image files. The
            // tablet list shows ride tracking before planning, and the phone list shows them in
            // the reverse order.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                return new List<Tutorial>(new Tutorial[]
                {
                    new Tutorial("TutorialTabConnect.png", StringResources.TutorialConnect, StringResources.TutorialAddVehicle),
                    new Tutorial("TutorialTabTracking.png", StringResources.TutorialRideTrackingAndGroupRide, StringResources.TutorialGroupRideDescription),
                    new Tutorial("TutorialTabPlanning.png", StringResources.TutorialPlanningTitle, StringResources.TutorialPlanning),
                    new Tutorial("TutorialTabIndFlyOver.png", StringResources.FlyoverText, StringResources.TutorialRecord),
                    new Tutorial("TutorialTabCommunity.png", StringResources.TutorialRiderCommunity, StringResources.TutorialCommunity),
                    new Tutorial("TutorialTabAccount.png", StringResources.HomeGuestPageVehicleCareTitle, StringResources.TutorialVehicleCareDesc)
                });
            }

            return new List<Tutorial>(new Tutorial[]
            {
                new Tutorial("TutorialConnect.png", StringResources.TutorialConnect, StringResources.TutorialAddVehicle),
                new Tutorial("TutorialPlanning.png", StringResources.TutorialPlanningTitle, StringResources.TutorialPlanning),
                new Tutorial("TutorialTracking.png", StringResources.TutorialRideTrackingAndGroupRide, StringResources.TutorialGroupRideDescription),
                new Tutorial("TutorialIndFlyOver.png", StringResources.FlyoverText, StringResources.TutorialRecord),
                new Tutorial("TutorialCommunity.png", StringResources.TutorialRiderCommunity, StringResources.TutorialCommunity),
                new Tutorial("TutorialAccount.png", StringResources.HomeGuestPageVehicleCareTitle, StringResources.TutorialVehicleCareDesc)
            });
        }

        /// <summary>
        /// Initializes the resources specific to ORVSNO sku.
        /// </summary>
        /// <returns>The orvsno resources.</returns>
        protected List<Tutorial> InitializeORVSNOResources()
        {
            // The tablet starts with five base slides, and the feature flags can add up to two
            // more near the front.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                var tutorials = new List<Tutorial>(new Tutorial[]
                {
                    new Tutorial("TutorialORVTabRideTrack.png", StringResources.TutorialRideTrackGroupRideTitle, StringResources.TutorialRideTrackGroupRIdeText, true),
                    new Tutorial("TutorialORVTabMaintenance.png", StringResources.TutoralMaintRemindersTitle, StringResources.TutoralMaintRemindersText),
                    new Tutorial("TutorialORVTabPlanRide.png", StringResources.TutorialPlanRideTitle, StringResources.TutorialPlanRideText),
                    new Tutorial("TutorialORVTabLandInfo.png", StringResources.TutorialLandInfo, StringResources.TutorialLandInfoDescription),
                    new Tutorial("TutorialORVTabAccount.png", StringResources.TutorialAccountTitle, StringResources.TutorialCreateAcct)
                });

                // Location alerts go to index 0 and check-in goes to index 1. With both flags on,
                // the list starts with location alerts, check-in, then ride tracking. With only
                // check-in on, check-in lands right after ride tracking.
                if (featureService.IsLocationAlertsEnabled())
                {
                    tutorials.Insert(0, new Tutorial("TutorialORVTabLocAlerts.png", StringResources.TutorialLocationAlertTitle, StringResources.TutorialLocationAlertText, true));
                }

                if (featureService.IsCheckInContactsEnabled())
                {
                    tutorials.Insert(1, new Tutorial("TutorialORVTabCheckIn.png", StringResources.TutorialCheckInMessageTitle, StringResources.TutorialCheckInMessageText, true));
                }

                return tutorials;
            }

            // The phone also starts with five base slides. Its last slide uses the flyover image
            // with the account texts.
            var tutorialsPhone = new List<Tutorial>(new Tutorial[]
            {
                new Tutorial("TutorialGroupRide.png", StringResources.TutorialRideTrackGroupRideTitle, StringResources.TutorialRideTrackGroupRIdeText, true),
                new Tutorial("TutorialMaintReminders.png", StringResources.TutoralMaintRemindersTitle, StringResources.TutoralMaintRemindersText),
                new Tutorial("TutorialPlanRide.png", StringResources.TutorialPlanRideTitle, StringResources.TutorialPlanRideText),
                new Tutorial("TutorialLandInfo.png", StringResources.TutorialLandInfo, StringResources.TutorialLandInfoDescription),
                new Tutorial("TutorialFlyover.png", StringResources.TutorialAccountTitle, StringResources.TutorialCreateAcct)
            });

            if (featureService.IsLocationAlertsEnabled())
            {
                tutorialsPhone.Insert(0, new Tutorial("TutorialLocation.png", StringResources.TutorialLocationAlertTitle, StringResources.TutorialLocationAlertText, true));
            }

            // The phone inserts check-in at index 2, so its place depends on the location slide.
            // With both flags on, the list starts with location, group ride, then check-in. With
            // only check-in on, it starts with group ride, maintenance, then check-in.
            if (featureService.IsCheckInContactsEnabled())
            {
                tutorialsPhone.Insert(2, new Tutorial("TutorialCheckIn.png", StringResources.TutorialCheckInMessageTitle, StringResources.TutorialCheckInMessageText, true));
            }

            return tutorialsPhone;
        }

        /// <summary>
        /// Navigation goes through the navigation service injected in this class.
        /// </summary>
        private async Task GoBack()
        {
            await navService.GoBack();
        }

        private void EvaluatePagePos()
        {
            // Only signed-out users are tracked. For authenticated users, OnSignInPage keeps its
            // last value.
            if (!AuthenticationService.IsUserAuthenticated)
            {
                // count is the last index, so six slides give 5. Items must be non-null and
                // non-empty, which holds once OnNavigatingTo has built the list. The last slide is
                // compared with CurrentItem using ==.
                var count = Items.Count() - 1;
                OnSignInPage = Items.ToList()[count] == CurrentItem;
            }
        }
    }
}
