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

    /// <summary>
    /// A page that is pushed and popped without the transition animation.
    /// </summary>
    public interface INoAnimationOnTransition
    {
    }
}
