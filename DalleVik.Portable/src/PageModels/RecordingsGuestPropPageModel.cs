/*
 * A page model that adds no behaviour of its own to PostSplashPageModel. Its constructor passes
 * the authentication state machine, configuration repository, login UI service, network and user
 * repository unchanged to the base class.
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
    public class RecordingsGuestPropPageModel : PostSplashPageModel
    {
        /// <summary>
        /// The parameter order has to match the base constructor it forwards to.
        /// </summary>
        public RecordingsGuestPropPageModel(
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
