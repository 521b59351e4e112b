/*
 * Page model for the login screen that wraps the authentication service's login, logout and
 * sign-up calls in commands that are created lazily and then cached. Login and sign-up both
 * publish LoginFlowDismissedMessage through the event hub once the service call completes, and
 * only login then navigates back. LoginLogoutCommand chooses between the cached login and logout
 * commands based on the service's authenticated flag at the time it is read.
 */
using System;
using System.Reactive;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable
{
    public class LoginPageModel : PageModelBase, IEnableLogger
    {
        protected readonly IEventHub eventHub;

        private CommandEx logInCommand;
        private CommandEx logoutCommand;
        private CommandEx signUpCommand;

        private IAuthenticationService authenticationService;

        public LoginPageModel(IAuthenticationService authenticationService, IEventHub eventHub)
        {
            // Assigned through the property so that the setter runs and raises change
            // notifications for the dependent commands.
            AuthenticationService = authenticationService;
            this.eventHub = eventHub;
        }

        public IAuthenticationService AuthenticationService
        {
            get => authenticationService;
            set
            {
                if (Equals(authenticationService, value))
                {
                    return;
                }

                authenticationService = value;
                RaisePropertyChanged(nameof(LoginLogoutCommand));
                RaisePropertyChanged(nameof(LogoutCommand));
                RaisePropertyChanged(nameof(AuthenticationService));
            }
        }

        public virtual CommandEx LoginCommand
        {
            get
            {
                // The lambda reads AuthenticationService when it runs, so the cached command uses
                // a replaced service; if Login throws, nothing is published and no navigation
                // happens.
                return logInCommand ?? (logInCommand = new CommandEx(async () =>
                {
                    await AuthenticationService.Login();

                    eventHub.Publish(new LoginFlowDismissedMessage());

                    await this.GoBack(false);
                }));
            }
        }

        public CommandEx LoginLogoutCommand
        {
            // Evaluated on each read; this class raises its change only when the service is
            // replaced, not when the login state changes.
            get => AuthenticationService.IsUserAuthenticated
                ? LogoutCommand
                : LoginCommand;
        }

        public virtual CommandEx LogoutCommand
        {
            get
            {
                return logoutCommand ?? (logoutCommand = new CommandEx(() =>
                {
                    return AuthenticationService.Logout(true, true, false);
                }));
            }
        }


        public CommandEx SignUpCommand
        {
            get
            {
                return signUpCommand ?? (signUpCommand = new CommandEx(async () =>
                {
                    await AuthenticationService.Signup();

                    eventHub.Publish(new LoginFlowDismissedMessage());
                }));
            }
        }


    }

}
