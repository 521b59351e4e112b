using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// The page that holds the app's navigation stacks (MainTabsPage); page models push and pop through it.
    /// </summary>
    public interface IRootNavigation
    {
        void PushPage(Page page, PageModelBase model);

        void PushModalPage(Page page, PageModelBase model, bool requireNavigation);

        void PopPage();

        void HandleOSBackNavigation();
    }
}
