/*
 * Thin protected shortcuts that forward back navigation, modal pops and popup navigation to the
 * INavigationService resolved from the TinyIoC container.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Services;
using TinyIoC;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The navigation-service shortcuts the newer page models call on their base.
    /// </summary>
    public abstract partial class PageModelBase
    {
        private static INavigationService NavigationService => TinyIoCContainer.Current.Resolve<INavigationService>();

        protected Task GoBack(object parameter, bool commandBypassed = false) => NavigationService.GoBack(parameter, commandBypassed);

        protected Task PopModal(object parameter = null, bool animate = true) => NavigationService.PopModal(parameter, animate);

        /// <summary>
        /// Lets callers write PopModal(false). Without this overload the bool would bind as the
        /// parameter of the other overload, and animate would stay true.
        /// </summary>
        protected Task PopModal(bool animate) => NavigationService.PopModal(null, animate);

        protected Task NavigateToPopup<T>(object parameter = null) where T : PageModelBase => NavigationService.NavigateToPopup<T>(parameter);
    }
}
