/*
 * Drives the post-splash choice between signing in and continuing as a guest, moving a shared
 * authentication state machine to match. The sign-in command first checks that the auth host
 * answers within three seconds. If it does not, the command shows an alert, and it falls back to
 * the guest path only when no authentication state has been set yet. Otherwise it shows the login
 * UI, replaces the stored user with the returned tokens and profile, and fires the Login
 * transition. A failed or cancelled login moves to guest unless the state is already anonymous,
 * and both successful paths end by navigating back.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using TinyIoC;
using Xamarin.Forms;
using XLabs.Platform.Services;

namespace DalleVik.Portable.PageModels
{
	public class PostSplashPageModel : PageModelBase, IEnableLogger
	{
		readonly ConfigurationRepository configRepository;
		CommandEx signUpSignInCommand;
		CommandEx skipSignInCommand;
		readonly INetwork network;
		readonly ILoginUIService loginUIService;
		readonly AuthenticationStateMachine authenticationStateMachine;
		UserRepository userRepository;

		public PostSplashPageModel(AuthenticationStateMachine authenticationStateMachine, ConfigurationRepository configRepository, ILoginUIService loginUIService, INetwork network, UserRepository userRepository)
		{
			this.authenticationStateMachine = authenticationStateMachine;
			this.configRepository = configRepository;
			this.loginUIService = loginUIService;
			this.network = network;
			UserRepository = userRepository;
		}

		public bool IsGuest
		{
			get
			{
				var result = authenticationStateMachine.CurrentState == AuthenticationState.Anonymous;

				return result;
			}
		}

		public CommandEx SignUpSignInCommand
		{
			// Created on first access and cached, so every binding gets the same command instance.
			get { return signUpSignInCommand ?? (signUpSignInCommand = new CommandEx(async () => await ShowLoginUI(), null, "SignUpSignInCommand")); }
		}

		public CommandEx SkipSignInCommand
		{
			get { return skipSignInCommand ?? (skipSignInCommand = new CommandEx(async () =>
            {
                    authenticationStateMachine.MoveNext(AuthenticationStateTransitionName.ContinueAsGuest);
                    await GoBack();
            }, null, "SkipSignInCommand")); }
		}

		protected UserRepository UserRepository
		{
			get { return userRepository; }
			private set
			{
				// Assigning the same repository again raises no change notification.
				if (userRepository == value)
				{
					return;
				}
				userRepository = value;
				RaisePropertyChanged("UserRepository");
			}
		}

		public async Task DisplayLoginUi()
		{
			AuthState user = null;
			// Any exception from the login UI is logged and treated like a cancelled login,
			// leaving user null.
			try
			{
				user = await loginUIService.DisplayLoginUi();
			}
			catch (Exception ex)
			{
				this.Log().WarnException("Exception at login", ex);
			}

			if (user != null)
			{
				// Any stored user is cleared before the upsert writes the new tokens and profile.
				await UserRepository.Delete();
				this.Log().Info("Logging in");
				await UserRepository.Upsert(userToUpdate =>
				{
					userToUpdate.AccessToken = user.AccessToken;
					userToUpdate.RefreshToken = user.RefreshToken;
					userToUpdate.Profile = user.Profile;
				});
				if (string.IsNullOrEmpty(user.Profile.Referrer))
				{
					var client = new OwnersServiceClient(UserRepository, configRepository, loginUIService);
					// The referrer call is not awaited; a fault is only logged, and the Login
					// transition below does not wait for it.
					client.SetReferrer(null).LogFaulted("Error when setting referrer", this);
				}
				authenticationStateMachine.MoveNext(AuthenticationStateTransitionName.Login);
			}
			else if (authenticationStateMachine.CurrentState != AuthenticationState.Anonymous)
			{
				authenticationStateMachine.MoveNext(AuthenticationStateTransitionName.ContinueAsGuest);
			}
		}

		async Task ShowLoginUI()
		{
			var uri = new Uri("https://" + AppConfig.Auth0DomainName);
			// Probes the DNS name of the auth host, with a three-second timeout.
			var isAvailable = await network.IsReachable(uri.DnsSafeHost, new TimeSpan(0, 0, 3));
			if (!isAvailable)
			{
				// Only when no authentication state exists yet does the app fall back to guest;
				// otherwise it just alerts and keeps the current state.
				if (authenticationStateMachine.CurrentState == AuthenticationState.None)
				{
					base.DialogService.Alert(GlobalAlert.NetworkConnectionNotAvailableLoggingInAsGuest.GetDisplayValue(), "Error");
					this.SkipSignInCommand.Execute(null);
				}
				else
				{
					base.DialogService.Alert(GlobalAlert.NetworkConnectionNotAvailable.GetDisplayValue(), "Error");
				}
				return ;
			}

			// Navigation back follows the login attempt whether or not a user came back.
			await DisplayLoginUi();
			await GoBack();
		}
	}
}
