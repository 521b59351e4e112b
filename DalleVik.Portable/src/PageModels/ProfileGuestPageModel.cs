/*
 * Adapts the shared guest page for the profile tab by passing GuestPageType.Profile to the base.
 * It also exposes a fixed icon file name for the tab.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class ProfileGuestPageModel : GuestPageModel
    {
        public ProfileGuestPageModel(IAuthenticationService authenticationService,
            IFeatureService featureService,
            IMessagingService messagingService,
            IRideTypeService rideTypeService,
            INavigationService navigationService,
            IEventHub eventHub,
            INetworkConnectivityService networkConnectivityService,
            ExternalContactViewModel externalContactViewModel) : base(authenticationService, featureService, messagingService, rideTypeService, navigationService, eventHub, networkConnectivityService, externalContactViewModel, GuestPageType.Profile)
        {
        }

        /// <summary>
        /// Fixed image name the view binds to as the tab icon.
        /// </summary>
        public string IconPath => "IconYou.png";
    }
}
