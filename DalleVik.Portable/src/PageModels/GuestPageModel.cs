/*
 * Backs a guest screen that asks the user to log in or sign up, and offers commands for login,
 * sign-up and going back. One constructor hands its five services to PostSplashPageModel. The
 * other passes null for all five and keeps only the authentication service and the page type,
 * which drive the login and sign-up commands and the Description text.
 */
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using XLabs.Platform.Services;
using DalleVik.Portable.Common.Events;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Guest screen after the splash. All behaviour comes from PostSplashPageModel, which receives
    /// every injected service unchanged.
    /// </summary>
    public class GuestPageModel : PostSplashPageModel
    {
        public GuestPageModel (
            AuthenticationStateMachine authenticationStateMachine, ConfigurationRepository configRepository, ILoginUIService loginUIService,
            INetwork network, UserRepository userRepository
        ) : base (
            authenticationStateMachine, configRepository, loginUIService, network, userRepository
        )
        {
        }

        readonly IAuthenticationService authenticationService;
        CommandEx loginCommand, signUpCommand, backOrDoneCommand;

        public GuestPageModel(IAuthenticationService authenticationService, IFeatureService featureService, IMessagingService messagingService,
            IRideTypeService rideTypeService, INavigationService navigationService, IEventHub eventHub,
            INetworkConnectivityService networkConnectivityService, ExternalContactViewModel externalContactViewModel, GuestPageType pageType
        ) : base(null, null, null, null, null)
        {
            this.authenticationService = authenticationService;
            PageType = pageType;
        }

        /// <summary>
        /// Rides and Waypoints each get their own prompt, and any other PageType falls back to the
        /// general title text. The text is worked out from PageType on every read.
        /// </summary>
        public string Description => PageType == GuestPageType.Rides ? StringResources.GuestLoginToTrackRides
            : PageType == GuestPageType.Waypoints ? StringResources.GuestLoginToAddWaypoints : StringResources.GuestLoginTitleText;
        /// <summary>
        /// Each command is built on first read and the same instance is returned after that, so all
        /// bindings share one command.
        /// </summary>
        public CommandEx LoginCommand => loginCommand ??= new CommandEx(async () => await authenticationService.Login());
        public CommandEx SignUpCommand => signUpCommand ??= new CommandEx(async () => await authenticationService.Signup());
        public CommandEx BackOrDoneCommand => backOrDoneCommand ??= new CommandEx(async () => await GoBack());

        public GuestPageType PageType { get; set; }
        public bool IsShowing { get; set; }
        public bool IsModal { get; set; }
    }
}
