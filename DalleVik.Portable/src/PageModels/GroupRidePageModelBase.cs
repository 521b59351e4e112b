/*
 * Keeps a bindable HasConnectivity flag in step with the network while the page is visible.
 * OnAppearing reads the current state from the connectivity service, then subscribes to
 * NetworkChangedMessage on the event hub. OnDisappearing removes that subscription. The stored
 * token is the only shared state, and it pairs each subscribe with one unsubscribe.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class GroupRidePageModelBase : PageModelBase
    {
        #region Fields

        private readonly IEventHub eventHub;
        private readonly INetworkConnectivityService networkConnectivityService;
        /// <summary>
        /// Token returned by the event hub; non-null exactly while a subscription is live, and
        /// needed to unsubscribe.
        /// </summary>
        private object networkChangedMessageToken;
        /// <summary>
        /// Starts true, so bindings treat the page as online until OnAppearing reads the real
        /// state.
        /// </summary>
        private bool hasConnectivity = true;

        #endregion

        #region Constructor

        public GroupRidePageModelBase(IEventHub eventHub, INetworkConnectivityService networkConnectivityService)
        {
            this.eventHub = eventHub;
            this.networkConnectivityService = networkConnectivityService;
        }

        #endregion

        #region Properties

        public bool HasConnectivity
        {
            get { return this.hasConnectivity; }
            set
            {
                if (this.hasConnectivity == value)
                {
                    return;
                }

                this.hasConnectivity = value;

                RaisePropertyChanged(nameof(this.HasConnectivity));
            }
        }

        #endregion

        #region Methods

        public override Task OnAppearing()
        {
            // The state is read before subscribing so the flag is correct even if no change
            // message ever arrives.
            this.HasConnectivity = this.networkConnectivityService.CanMakeNetworkCall();
            SubscribeToNetworkChangedMessages();

            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            UnSubscribeToNetworkChangedMessages();
            return base.OnDisappearing();
        }

        #region Event Subscriptions

        private void SubscribeToNetworkChangedMessages()
        {
            // The null check stops a second OnAppearing without an OnDisappearing from adding a
            // duplicate handler.
            if (this.networkChangedMessageToken == null)
            {
                this.networkChangedMessageToken = this.eventHub.Subscribe<NetworkChangedMessage>(msg =>
                {
                    // Each message sets the flag from the new access state; the setter raises a
                    // change only when the value differs.
                    this.HasConnectivity = msg.NewAccess.CanMakeNetworkCall();
                });
            }
        }

        private void UnSubscribeToNetworkChangedMessages()
        {
            if (this.networkChangedMessageToken != null)
            {
                this.eventHub.Unsubscribe<NetworkChangedMessage>(this.networkChangedMessageToken);
                // Clearing the token lets the next OnAppearing subscribe again.
                this.networkChangedMessageToken = null;
            }
        }

        #endregion Event Subscriptions

        #endregion Methods
    }
}
