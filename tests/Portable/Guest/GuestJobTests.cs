/*
 * Checks that the rides guest page model's login and sign-up commands call the authentication
 * service once each, in that order, and that the page type is Rides. Every dependency is a
 * DispatchProxy built on Stand from the misc tests, which records the calls made on it.
 */
using System.Linq;
using System.Reflection;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xunit;
using Stand = DalleVik.Tests.Portable.Misc.MiscJobTests.Stand;

namespace DalleVik.Tests.Portable.Guest
{
    public class GuestJobTests
    {
        /// <summary>
        /// Returns a proxy for interface T whose calls are handled, and recorded, by Stand.
        /// </summary>
        static T Fake<T>() => DispatchProxy.Create<T, Stand>();

        [Fact]
        public void AGuestPagesSignInAndSignUpButtonsOpenSignInAndSignUp()
        {
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            var auth = Fake<IAuthenticationService>();
            var model = new RidesGuestPageModel(auth, Fake<IFeatureService>(), Fake<IMessagingService>(), Fake<IRideTypeService>(),
                Fake<INavigationService>(), Fake<IEventHub>(), null, Fake<INetworkConnectivityService>());
            model.LoginCommand.Execute(null);
            model.SignUpCommand.Execute(null);
            // Casting the proxy to Stand exposes the calls it recorded, which are compared by name
            // and in order.
            Assert.Equal(new[] { "Login", "Signup" }, ((Stand)(object)auth).Calls.Select(c => c.Name));
            Assert.Equal(GuestPageType.Rides, model.PageType);
        }
    }
}
