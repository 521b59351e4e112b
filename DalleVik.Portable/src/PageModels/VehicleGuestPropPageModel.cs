/*
 * A page model with no members of its own beyond construction. It hands the authentication state
 * machine, configuration repository, login UI service, network and user repository straight to
 * PostSplashPageModel, which supplies all behaviour.
 */
using System;
using DalleVik.Portable.Models;
using Acr.UserDialogs;
using Xamarin.Forms;
using Action = System.Action;
using XLabs.Platform.Services;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    public class VehicleGuestPropPageModel : PostSplashPageModel
    {
        /// <summary>
        /// The arguments go to the base constructor unchanged and in the same order.
        /// </summary>
        public VehicleGuestPropPageModel(
            AuthenticationStateMachine authenticationStateMachine,
            ConfigurationRepository configRepository,
            ILoginUIService loginUIService,
            INetwork network,
            UserRepository userRepository)
            : base(authenticationStateMachine, configRepository, loginUIService, network, userRepository)
        {
        }
    }
}
