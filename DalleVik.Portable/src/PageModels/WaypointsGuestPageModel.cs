/*
 * Registers the waypoints guest page under PageKeys.WAYPOINTS_GUEST as a GuestPageModel fixed to
 * GuestPageType.Waypoints, and adds no behavior of its own.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using System.Composition;

namespace DalleVik.Portable.PageModels
{
    [ExportPage(PageKeys.WAYPOINTS_GUEST)]
    public class WaypointsGuestPageModel : GuestPageModel
    {
        /// <summary>
        /// Passes every service on unchanged. In the base call, networkConnectivityService comes
        /// before externalContactViewModel, the reverse of this constructor's order.
        /// </summary>
        public WaypointsGuestPageModel(
            IAuthenticationService authenticationService,
            IFeatureService featureService,
            IMessagingService messagingService,
            IRideTypeService rideTypeService,
            INavigationService navigationService,
            IEventHub eventHub,
            ExternalContactViewModel externalContactViewModel,
            INetworkConnectivityService networkConnectivityService) :
            base(
                authenticationService,
                featureService,
                messagingService,
                rideTypeService,
                navigationService,
                eventHub,
                networkConnectivityService,
                externalContactViewModel,
                GuestPageType.Waypoints)
        {
        }
    }
}
