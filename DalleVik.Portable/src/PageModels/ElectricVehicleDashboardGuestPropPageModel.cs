/*
 * Page model with no members of its own; all its behavior comes from PostSplashPageModel.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using XLabs.Platform.Services;

namespace DalleVik.Portable.PageModels
{
	public class ElectricVehicleDashboardGuestPropPageModel : PostSplashPageModel
	{
		/// <summary>
		/// Passes each injected service to the base constructor unchanged and in order, so this
		/// signature must track any change to the base constructor.
		/// </summary>
		public ElectricVehicleDashboardGuestPropPageModel(AuthenticationStateMachine authenticationStateMachine, ConfigurationRepository configRepository, ILoginUIService loginUIService, INetwork network, UserRepository userRepository) : base(authenticationStateMachine, configRepository, loginUIService, network, userRepository)
		{

		}
	}
}
