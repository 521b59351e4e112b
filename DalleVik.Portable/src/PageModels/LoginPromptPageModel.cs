/*
 * Shows the login prompt, adding a ride-type-aware background and a way to skip sign-in. Skipping
 * continues as a guest, closes the modal and then publishes a dismissal message, in that order.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class LoginPromptPageModel : LoginPageModel
    {
        private readonly IFeatureService featureService;
        private readonly IRideTypeService rideTypeService;
        private readonly INavigationService navigationService;

        private CommandEx skipSignInCommand;

        public LoginPromptPageModel(IAuthenticationService authenticationService, IFeatureService featureService,
            IRideTypeService rideTypeService, IEventHub eventHub, INavigationService navigationService) : base(authenticationService, eventHub)
        {
            this.featureService = featureService;
            this.rideTypeService = rideTypeService;
            this.navigationService = navigationService;
        }

        public ImageSource BackgroundImage
        {
            get
            {
                // Computed on every read and never announced through a change notification. When
                // ride types are on, the type is embedded in the name, so a type printing as Trail
                // gives "BackgroundTrail.jpg". The string converts implicitly to ImageSource.
                if (featureService.IsRideTypesEnabled())
                {
                    return $"Background{rideTypeService.CurrentRideType}.jpg";
                }

                return "Background.jpg";
            }
        }

        public CommandEx SkipSignInCommand
        {
            get
            {
                // Built on first read and cached, so bindings always get the same command
                // instance.
                return skipSignInCommand ?? (skipSignInCommand = new CommandEx(async () =>
                {
                    await AuthenticationService.ContinueAsGuest();
                    await navigationService.PopModal();
                    // Published only after the modal has popped, so listeners react once the
                    // prompt is already gone.
                    eventHub.Publish(new LoginFlowDismissedMessage());
                }));
            }
        }
    }
}
