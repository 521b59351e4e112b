using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Forward moves return an INavigationResult. Backward moves return a plain Task, except
    /// PopPopupAsync and GoBackTo, which also return a result.
    /// </summary>
    public interface INavigationService
    {
        
        /// <summary>
        /// Gets or sets a flag indicating the current page has an action that should be
        /// dismissable if the user taps the back button.
        /// </summary>
        bool HasActionsToDismiss { get; set; }
        
        /// <summary>
        /// Popup display is requested through this event rather than through a return value, so a
        /// page shows nothing unless something subscribes.
        /// </summary>
        event EventHandler<PageBase.DisplayPopupRequestedEventArgs> DisplayPopupEvent;

        event EventHandler<PageBase.DisplayOverlayEventArgs> DisplayOverlayEvent;

        /// <summary>
        /// Navigate to the specified page model type.
        /// </summary>
        /// <param name="pageModelType">PageModel to navigate to.</param>
        /// <param name="parameter">The navigation parameter.</param>
        Task<INavigationResult> NavigateTo(
            Type pageModelType,
            object parameter = null);

        /// <summary>
        /// Navigate to the specified page model type.
        /// </summary>
        /// <typeparam name="TPageModel">PageModel to navigate to.</typeparam>
        /// <param name="parameter">The navigation parameter.</param>
        Task<INavigationResult> NavigateTo<TPageModel>(
            object parameter = null)
            where TPageModel : PageModelBase;

        /// <summary>
        /// The Uri overload takes its documentation from this one, so any note written here covers
        /// both overloads.
        /// </summary>
        Task NavigateToExternalUri(string uri);
        

        /// <inheritdoc cref="NavigateToExternalUri(string)"/>
        Task NavigateToExternalUri(Uri uri);

        /// <summary>
        /// Navigates to the specified model as a "Modal" configuration. This is useful for registration page flows,
        /// account details, or any other situation where you want the user to go through a sequential series of screens
        /// without allowing them the freedom to navigate elsewhere.
        /// </summary>
        /// <returns>The navigation result.</returns>
        /// <param name="pageModelType">Page model type.</param>
        /// <param name="parameter">The navigation parameter.</param>
        /// <param name="requireNavigation">
        /// If set to <c>true</c> require navigation and give a Toast if the requested navigation
        /// was not possible.
        /// </param>
        Task<INavigationResult> NavigateToModal(
            Type pageModelType,
            object parameter = null,
            bool requireNavigation = false);
        
        /// <summary>
        /// Navigates to the specified model as a "Modal" configuration. This is useful for registration page flows,
        /// account details, or any other situation where you want the user to go through a sequential series of screens
        /// without allowing them the freedom to navigate elsewhere.
        /// </summary>
        /// <returns>The navigation result.</returns>
        /// <param name="requireNavigation">
        /// If set to <c>true</c> require navigation and give a Toast if the requested navigation
        /// was not possible.
        /// </param>
        /// <typeparam name="TPageModel">The 1st type parameter.</typeparam>
        Task<INavigationResult> NavigateToModal<TPageModel>(bool requireNavigation = false)
            where TPageModel : PageModelBase;

        /// <inheritdoc cref="NavigateToModal{TPageModel}(bool)"/>
        Task<INavigationResult> NavigateToModal<TPageModel>(object parameter, bool requireNavigation = false, bool animated = true)
            where TPageModel : PageModelBase;

        /// <summary>
        /// Unlike NavigateToModal, there is no requireNavigation flag here.
        /// </summary>
        Task<INavigationResult> NavigateToPopup<TPageModel>(
            object parameter = null)
            where TPageModel : PageModelBase;

        /// <summary>
        /// This is the only pop that reports an INavigationResult, so callers can see how the popup
        /// close turned out.
        /// </summary>
        Task<INavigationResult> PopPopupAsync(object parameter = null);
        
        /// <summary>
        /// Navigate to the previous page using the navigation service.
        /// </summary>
        Task GoBack(object parameter = null, bool commandBypassed = false, bool animated = true);

        /// <summary>
        /// Navigate to the previous page using the navigation service.
        /// </summary>
        /// <typeparam name="TPage">The page to navigate back to.</typeparam>
        Task PopToPageAsync<TPage>(bool withTabSwitching = false)
            where TPage : ContentPage;

        /// <summary>
        /// The animate flag defaults to true, so pass false for a pop without animation.
        /// </summary>
        Task PopModal(object parameter = null, bool animate = true);

        /// <summary>
        /// Clears the navigation stack and moves to the root.
        /// </summary>
        Task PopToRootAsync(bool animate = true);

        /// <summary>
        /// A call such as PopToRootAsync(false) binds to the bool-only overload, while
        /// PopToRootAsync(null) binds here. To pass a bool as the parameter, cast it to object.
        /// </summary>
        Task PopToRootAsync(object param, bool animate = true);

        /// <summary>
        /// Navigate to the last PageModel of type `TPageModel`.
        /// </summary>
        /// <typeparam name="TPageModel">The page to navigate back to.</typeparam>
        Task<INavigationResult> GoBackTo<TPageModel>(object parameter = null, bool commandBypassed = false)
            where TPageModel : PageModelBase;

        /// <summary>
        /// The check is keyed by page instance id, not by type, so two instances of the same page
        /// are told apart.
        /// </summary>
        bool IsShowingPopup(Guid pageInstanceId);
        
        bool CurrentPageWillExitOnBack();

        /// <summary>
        /// Determines if the visible page has the provided view model type bound
        /// </summary>
        /// <param name="currentPageModelType">Page model</param>
        bool IsCurrentPageModel(Type currentPageModelType);

        /// <summary>
        /// Gets the current navigation stack.
        /// </summary>
        /// <returns>The current navigation stack.</returns>
        List<Page> GetCurrentNavigationStack();
    }
}
