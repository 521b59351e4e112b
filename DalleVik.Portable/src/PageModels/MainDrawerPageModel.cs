/*
 * Shows or hides the drawer's vehicles button depending on whether a user is signed in, and runs a
 * full synchronization whenever one is. Two paths set this state: authentication-change messages,
 * handled on the main thread from construction onward, and a repository lookup each time the page
 * is navigated to.
 */
using DalleVik.Portable.Entities;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class MainDrawerPageModel : PageModelBase, IEnableLogger
    {
        UserRepository userRepository;
        ISynchronizer synchronizer;

        public MainDrawerPageModel(UserRepository userRepository, ISynchronizer synchronizer)
        {
            this.userRepository = userRepository;
            this.synchronizer = synchronizer;

            // Any state change updates the button, but only a change to Authenticated starts a
            // sync; nothing follows the await, so leaving the main thread afterwards has no
            // effect.
            this.SubscribeOnMainThread(async (AuthenticationStateChangedMessage msg) =>
            {
                this.Log().Debug("Received authentication message in MainDrawerPageModel. Current state is {0}", msg.NewAuthenticationState);
                this.ShowVehiclesButton = msg.NewAuthenticationState == AuthenticationState.Authenticated;
                if(msg.NewAuthenticationState == AuthenticationState.Authenticated)
                {
                    await this.synchronizer.SynchronizeAll().ConfigureAwait(false);
                }
            });
        }

        private bool showVehiclesButton;
        public bool ShowVehiclesButton
        {
            get { return this.showVehiclesButton; }
            set
            {
                // Returning early on an unchanged value means PropertyChanged fires only on real
                // transitions.
                if (this.showVehiclesButton == value)
                    return;

                this.showVehiclesButton = value;
                RaisePropertyChanged(nameof(ShowVehiclesButton));
            }
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            var user = await this.userRepository.Get(false);

            // Resetting to false first ensures a missing user hides a button left visible from an
            // earlier state.
            this.ShowVehiclesButton = false;
            if(user != null)
            {
                // User restored... update synchronizer
                this.ShowVehiclesButton = true;
                await this.synchronizer.SynchronizeAll().ConfigureAwait(false);
            }
        }
    }
}
