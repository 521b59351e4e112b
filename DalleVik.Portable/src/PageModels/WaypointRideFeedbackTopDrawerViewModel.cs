/*
 * Declares a top-drawer view model for waypoint ride feedback that adds no state or behaviour of
 * its own. Its constructor takes the services the base view model needs and passes each one
 * straight on, so all drawer behaviour comes from TopDrawerViewModel.
 */
using System.Reactive.Linq;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class WaypointRideFeedbackTopDrawerViewModel : TopDrawerViewModel
    {     
        /// <summary>
        /// Each injected service reaches the base constructor unchanged. The dialog service is
        /// passed before the configuration service, the reverse of the order in which this
        /// constructor receives them.
        /// </summary>
        public WaypointRideFeedbackTopDrawerViewModel(
            IAuthenticationService authenticationService,
            IConfigurationService configurationService,
            IUserDialogs dialogService,
            IExternalShareService shareService,
            IEventHub eventHub,
            ITopDrawerNavigationService topDrawerNavigationService,
            IFeatureService featureService,
            INavigationService navigationService,
            IThreadInvocationHelper threadHelper)
            : base(authenticationService,
                   dialogService,
                   configurationService,
                   shareService,
                   eventHub,
                   topDrawerNavigationService,
                   featureService,
                   navigationService,
                   threadHelper)
        {
        }
    }
}
