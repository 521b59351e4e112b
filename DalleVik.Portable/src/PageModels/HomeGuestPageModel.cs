/*
 * Guest home screen model that builds on the login page model and tracks whether a network call is
 * currently possible. It reads connectivity once at construction, then updates HasConnectivity
 * from each NetworkChangedMessage delivered on the UI thread.
 */
using System;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class HomeGuestPageModel : LoginPageModel
    {
        private readonly INetworkConnectivityService networkConnectivityService;

        private bool _hasConnectivity;

        public HomeGuestPageModel(
            INetworkConnectivityService networkConnectivityService,
            IAuthenticationService authenticationService,
            IEventHub eventHub)
            : base(authenticationService, eventHub)
        {
            this.networkConnectivityService = networkConnectivityService;

            HasConnectivity = this.networkConnectivityService.CanMakeNetworkCall();

            // The handler runs on the UI thread, so the PropertyChanged event it raises reaches
            // the bindings there.
            this.eventHub.SubscribeOnUiThread<NetworkChangedMessage>(msg =>
            {
                HasConnectivity = msg.NewAccess.CanMakeNetworkCall();
            });
        }

        public bool HasConnectivity
        {
            get { return _hasConnectivity; }
            set
            {
                if (_hasConnectivity != value)
                {
                    _hasConnectivity = value;
                    RaisePropertyChanged(nameof(HasConnectivity));
                }
            }
        }

        /// <summary>
        /// Turns each literal backslash-n pair in the resource text into a real line break.
        /// </summary>
        public string TrackRidesTextBody { get { return StringResources.HomeGuestPageTrackRidesDescription.Replace("\\n", "\n"); } }
    }
}
