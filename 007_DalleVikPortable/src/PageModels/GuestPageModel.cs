using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using XLabs.Platform.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Guest screen after the splash. All behaviour comes from PostSplashPageModel, which receives
    /// every injected service unchanged.
    /// </summary>
    public class GuestPageModel : PostSplashPageModel
    {
        public GuestPageModel (
            AuthenticationStateMachine authenticationStateMachine, ConfigurationRepository configRepository, ILoginUIService loginUIService,
            INetwork network, UserRepository userRepository
        ) : base (
            authenticationStateMachine, configRepository, loginUIService, network, userRepository
        )
        {
        }

        public GuestPageType PageType { get; set; }
        public bool IsShowing { get; set; }
        public bool IsModal { get; set; }
    }
}
