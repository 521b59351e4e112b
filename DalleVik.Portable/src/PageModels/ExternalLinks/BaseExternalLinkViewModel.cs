/*
 * Base for side-drawer link items that open an external address. Subclasses supply the display
 * text and the Uri, and a tap runs OnTappedAsync, which navigates there through the navigation
 * service.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.ExternalLinks
{
    public abstract class BaseExternalLinkViewModel : Base.BindableViewModelBase, IExternalLinkViewModel
    {
        private ICommand tappedCommand;

        public abstract string DisplayText { get; }

        protected abstract Uri Uri { get; }

        /// <summary>
        /// The command is created on first read and cached, so bindings always get the same command
        /// instance.
        /// </summary>
        public ICommand TappedCommand => tappedCommand ?? (tappedCommand = new CommandEx(OnTappedAsync, null,
        nameof(TappedCommand)));

        protected INavigationService NavigationService { get; }

        public BaseExternalLinkViewModel(INavigationService navigationService)
        {
            NavigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
        }

        protected virtual async Task OnTappedAsync(object arg)
        {
            // A null Uri makes the tap a no-op.
            if (Uri == null)
                return;

            await NavigationService.NavigateToExternalUri(Uri);
        }
    }
}
