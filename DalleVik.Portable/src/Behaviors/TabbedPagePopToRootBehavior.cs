/*
 * On each tab change, pops the navigation stack of the tab just left back to its root, but only
 * when the TabNavigationPage attached properties opt that page in. Before popping, OnClosing is
 * awaited on each non-root page model from the top of the stack down, then
 * OnNavigatingBackTo(null) on the root's model.
 */
using System;
using System.Linq;
using DalleVik.Portable.Pages;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class TabbedPagePopToRootBehavior : BaseMultiPageCurrentPageChangedBehavior<Page>
    {
        protected Page? PreviousPage { get; set; }

        protected override void OnCurrentPageChanged(object sender, EventArgs e)
        {
            if (AssociatedObject == null)
            {
                PreviousPage = null;
                return;
            }

            HandlePopToRootOnTabChanged(PreviousPage);
            // The page is stored after handling so that the next change acts on the tab being
            // left. The handler is async void and is not awaited here.
            PreviousPage = AssociatedObject.CurrentPage;
        }

        private async void HandlePopToRootOnTabChanged(Page? previousPage)
        {
            var navigation = previousPage?.Navigation;
            if (navigation == null)
            {
                return;
            }

            if (!TabNavigationPage.GetTabChangedPopToRoot(previousPage))
            {
                return;
            }

            // Do not pop up if there are any modal pages
            if (navigation.ModalStack.Count > 0 && !TabNavigationPage.GetTabChangedPopToRootOnModalPages(previousPage))
            {
                return;
            }

            // Any exception from the page-model hooks or from PopToRootAsync is swallowed, so the
            // tab change proceeds regardless.
            try
            {
                var navigationStack = navigation.NavigationStack;
                if (navigationStack != null)
                {
                    // Index zero of NavigationStack is the root page. Reversing the stack visits
                    // pages from the topmost down.
                    var rootPage = navigationStack.First();
                    var reversedNavigationStack = navigationStack.Reverse().ToList();
                    foreach (var page in reversedNavigationStack)
                    {
                        if (page == rootPage) continue;

                        if (page.BindingContext is PageModels.PageModelBase pageModelBase)
                        {
                            await pageModelBase.OnClosing();
                        }
                    }

                    if (rootPage.BindingContext is PageModels.PageModelBase rootPageModelBase)
                        await rootPageModelBase.OnNavigatingBackTo(null);
                }

                await navigation.PopToRootAsync();
            }
            catch
            {
            }
        }
    }
}
