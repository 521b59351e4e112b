using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// The page that holds the app's navigation stacks (MainTabsPage); page models push and pop through it.
    /// </summary>
    public interface IRootNavigation
    {
        IReadOnlyList<Page> ModalStack { get; }

        IReadOnlyList<Page> NavigationStack { get; }

        Page DisplayedPage { get; }

        void PushPage(Page page, PageModelBase model);

        void PushModalPage(Page page, PageModelBase model, bool requireNavigation);

        void PopPage(bool animate = true);

        void HandleOSBackNavigation();

        Task PushPageAsync(Page page, PageModelBase model);

        Task PushModalPageAsync(Page page, PageModelBase model, bool requireNavigation, bool animate = true);

        Task PopPageAsync(bool animate = true);

        Task PopToRootAsync(bool animate);

        Task PopToPageAsync<TPage>(bool withTabSwitching);

        Task PopModalAsync(bool animate);
    }

    /// <summary>
    /// A page that is pushed and popped without the transition animation.
    /// </summary>
    public interface INoAnimationOnTransition
    {
    }
}
