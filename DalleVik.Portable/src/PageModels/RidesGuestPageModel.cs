/*
 * Registers the rides guest page under PageKeys.RIDES_GUEST as a GuestPageModel fixed to
 * GuestPageType.Rides, and adds no behavior of its own.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using System.Composition;

namespace DalleVik.Portable.PageModels
{
    [ExportPage(PageKeys.RIDES_GUEST)]
    public class RidesGuestPageModel : GuestPageModel
    {
        /// <summary>
        /// The base takes networkConnectivityService before externalContactViewModel, the reverse
        /// of this constructor's parameter order.
        /// </summary>
        public RidesGuestPageModel(IAuthenticationService authenticationService,
            IFeatureService featureService,
            IMessagingService messagingService,
            IRideTypeService rideTypeService,
            INavigationService navigationService,
            IEventHub eventHub,
            ExternalContactViewModel externalContactViewModel,
            INetworkConnectivityService networkConnectivityService) :
            base(authenticationService,
                featureService,
                messagingService,
                rideTypeService,
                navigationService,
                eventHub,
                networkConnectivityService,
                externalContactViewModel,
                GuestPageType.Rides)
        {
        }
    }
}
