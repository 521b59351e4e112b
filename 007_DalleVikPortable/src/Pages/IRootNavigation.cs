using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// The app's root page: pushes and pops pages on the displayed tab and on the modal stack.
    /// </summary>
    public interface IRootNavigation
    {
        IReadOnlyList<Page> ModalStack { get; }

        IReadOnlyList<Page> NavigationStack { get; }

        Page DisplayedPage { get; }

        void HandleOSBackNavigation();

        void PushPage(Page page, PageModelBase model);

        void PushModalPage(Page page, PageModelBase model, bool requireNavigation);

        void PopPage();

        Task PushPageAsync(Page page, PageModelBase model);

        Task PushModalPageAsync(Page page, PageModelBase model, bool requireNavigation);

        Task PopPageAsync();

        Task PopToRootAsync(bool animate);

        Task PopToPageAsync<TPage>(bool withTabSwitching);

        Task PopModalAsync(bool animate);
    }
}
