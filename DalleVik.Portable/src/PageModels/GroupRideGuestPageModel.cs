/*
 * Adapts the shared guest page for group rides by passing GuestPageType.GroupRide to the base. It
 * also records whether the page was opened as a modal, based on the navigation parameter it
 * receives. Views can bind to that flag.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.PageModels
{
    public class GroupRideGuestPageModel : GuestPageModel
    {
        public GroupRideGuestPageModel(IAuthenticationService authenticationService,
            IFeatureService featureService,
            IMessagingService messagingService,
            IRideTypeService rideTypeService,
            INavigationService navigationService,
            IEventHub eventHub,
            ExternalContactViewModel externalContactViewModel,
            INetworkConnectivityService networkConnectivityService) : base(authenticationService, featureService, messagingService, rideTypeService, navigationService, eventHub, networkConnectivityService, externalContactViewModel, GuestPageType.GroupRide)
        {
        }

        /// <summary>
        /// Backing field for IsPagePresentedModally; false until a matching navigation parameter
        /// arrives.
        /// </summary>
        private bool isPagePresentedModally;

        public bool IsPagePresentedModally
        {
            get => this.isPagePresentedModally;
            set
            {
                // Equal values return early so bindings see no change notification.
                if (this.isPagePresentedModally == value) return;
                this.isPagePresentedModally = value;
                RaisePropertyChanged(nameof(this.IsPagePresentedModally));
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // Only the exact PresentPageAsModalNavParam string sets the flag; any other parameter,
            // including null or a non-string, leaves it as it was.
            if (parameter is string param && param == PageModelBase.PresentPageAsModalNavParam)
            {
                this.IsPagePresentedModally = true;
            }

            // The parameter is still passed to the guest base so its own navigation handling runs.
            return base.OnNavigatingTo(parameter);
        }
    }
}
