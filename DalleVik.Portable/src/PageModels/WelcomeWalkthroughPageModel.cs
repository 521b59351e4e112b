/*
 * Backs the welcome walkthrough screen with one done command, and passes every constructor
 * dependency straight to the base page model. Invoking the command records a "Use Walkthrough"
 * analytics event, then awaits GoBack from the base class.
 */
namespace DalleVik.Portable.PageModels
{
	using System;
	using System.Collections.Generic;
	using System.Reactive;
	using System.Reactive.Linq;
	using System.Threading.Tasks;

	using DalleVik.Portable.Models;
	using DalleVik.Portable.Services;
	using DalleVik.Portable.Storage;

	using XLabs.Platform.Services;

	/// <summary>
	/// Page model for the welcome walkthrough.
	/// </summary>
	public class WelcomeWalkthroughPageModel : PostSplashPageModel
	{
		public WelcomeWalkthroughPageModel(AuthenticationStateMachine authenticationStateMachine,
										   ConfigurationRepository configRepository,
										   ILoginUIService loginUIService,
										   INetwork network,
										   UserRepository userRepository)
			: base(authenticationStateMachine, configRepository, loginUIService, network, userRepository)
		{
			// The can-execute delegate returns true, so the command is always enabled.
			this.DoneCommand = new CommandEx(async () => await HandleDone(), () => true);
		}

		CommandEx _doneCommand;
		public CommandEx DoneCommand
		{
			get { return _doneCommand; }
			private set
			{
				var current_value = this;
				// Reassigning the same instance raises no change notification.
				if (_doneCommand == value)
					return;
				_doneCommand = value;
				current_value.RaisePropertyChanged("DoneCommand");
			}
		}

		async Task HandleDone()
		{
			AnalyticsService.Instance.Client.Track("Use Walkthrough", new Dictionary<string,string> {
				{AnalyticsService.PropValue, AnalyticsService.PropValue_QuestionMarkButton}
			});

			// Navigation starts only after Track returns, so the event is recorded before the page
			// is left.
			await GoBack(false);
		}
	}
}
