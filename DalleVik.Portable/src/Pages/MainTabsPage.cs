/*
 * A tabbed root page builds one NavigationPage per entry in the page model's AllTabs list. It
 * routes push, pop and modal navigation to whichever tab or modal is on top. Tabs are first built
 * on the first OnAppearing that does not start the login sequence, and later AllTabs changes
 * rebuild or patch them on the main thread. The model's ActiveTab and the shown tab are kept in
 * step both ways by matching icon strings. Size changes publish orientation messages, and on
 * Android, back navigation out of a modal re-raises appearing on the page that becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Splat;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using TinyIoC;
using Xamarin.Forms;
using XLabs.Enums;
using XLabs.Platform.Device;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Pages
{
    public class MainTabsPage : TabbedPage, IRootNavigation, IEnableLogger, IMessenger
    {
        /// <summary>
        /// Stays true until an OnAppearing that does not go into login; while true, AllTabs changes
        /// and landscape redirection are ignored, leaving tab building to OnAppearing.
        /// </summary>
        bool waitingForFirstAppearing = true;
        MainTabsPageModel pageModel;
        IKeyboardService keyboardService;
		ILifecycleService lifecycleService;
        /// <summary>
        /// Starts false, so the first portrait-shaped allocation counts as a change once the device
        /// also reports portrait.
        /// </summary>
        bool isPortrait;
        IDevice device;

        public MainTabsPage(MainTabsPageModel pageModel, IKeyboardService keyboardService, ILifecycleService lifecycleService, IDevice device)
        {
            this.pageModel = pageModel;
            this.keyboardService = keyboardService;
			this.lifecycleService = lifecycleService;
            this.device = device;

            Appearing += (sender, e) =>
            {
                // The cast relies on every child being a NavigationPage, which PopulateTabs and
                // the login placeholder both provide; the null check covers a tabbed page with no
                // current page yet.
                var currentNavPage = (NavigationPage)((TabbedPage)sender).CurrentPage;
                if (currentNavPage != null)
                {
                    currentNavPage.BarBackgroundColor = ColorPalette.NavBarBackground;
                }
            };

            CurrentPageChanged += (sender, e) =>
            {
                var currentNavPage = (NavigationPage)((TabbedPage)sender).CurrentPage;
                if (currentNavPage != null)
                {
                    Page currentPage = currentNavPage.CurrentPage;
                    MessagingCenter.Send<AnalyticsTrackedMessage>(new AnalyticsTrackedMessage(currentPage, "Tabbed to Page"), String.Empty);
                }

                // handle becoming active tab
                if ((this.CurrentPage != null) && (pageModel.AllTabs != null))
                {
                    // Tabs are matched by icon string and the first match wins; if none matches,
                    // ActiveTab becomes null.
                    var newTab = pageModel.AllTabs.FirstOrDefault(t => t.Icon == (string)CurrentPage.Icon);
                    // This raises the ActiveTab handler below, but the current page's icon already
                    // equals the new tab's, so that handler does nothing and no loop occurs.
                    pageModel.ActiveTab = newTab;
                }
            };

            pageModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "AllTabs")
                {
                    // Before the first appearing the new list is left for OnAppearing to build
                    // from.
                    if (!waitingForFirstAppearing)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PopulateTabs();
                            this.Publish (new TabBarAppearingMessage ());
                        });
                    }
                }
                else if (e.PropertyName == "ActiveTab")
                {
                    // Acts only when the model names a tab other than the one shown: the child
                    // with that icon becomes current and its stack is popped to root without
                    // animation.
                    if (pageModel.ActiveTab != null && (string)CurrentPage.Icon != pageModel.ActiveTab.Icon)
                    {
                        Page toPage = this.Children.FirstOrDefault(p => ((string)p.Icon) == pageModel.ActiveTab.Icon);
                        if (toPage != null)
                        {
                            CurrentPage = toPage;
                            // return the newly selected tab to its root page
                            toPage.Navigation.PopToRootAsync(false);
                        }
                    }
                }
            };
        }

        #region IRootNavigation implementation

        /// <summary>
        /// Compares the modal stack size with a per-platform baseline (iOS 0, Android 1, Windows
        /// Phone 0), so on Android a single modal entry means no user modal; e.g. two entries on
        /// Android gives true.
        /// </summary>
        bool ModalPresent
        {
            get
            {
                return Navigation.ModalStack.Count != Device.OnPlatform<int>(0, 1, 0);
            }
        }

        /// <summary>
        /// Without a modal, pushes onto the current tab's NavigationPage, unanimated for
        /// INoAnimationOnTransition pages; with a modal, pushes animated onto the top modal, which
        /// must be a NavigationPage. The returned task is not awaited.
        /// </summary>
        public void PushPage(Page page, PageModelBase model)
        {
            if (ModalPresent == false)
            {
                bool withAnimation = !(page is INoAnimationOnTransition);
                ((NavigationPage)CurrentPage).PushAsync(page, withAnimation);
            }
            else
            {
                var topModalMap = Navigation.ModalStack.Last();
                ((NavigationPage)topModalMap).PushAsync(page);
            }
        }

        public void PushModalPage(Page page, PageModelBase model, bool requireNavigation)
        {
            bool withAnimation = !(page is INoAnimationOnTransition);
            if (requireNavigation)
            {
                // Wrapping gives the modal its own navigation bar and is what lets PushPage push
                // inside it later.
                var newNavPage = new NavigationPage(page);
                newNavPage.BarBackgroundColor = ColorPalette.NavBarBackground;
                CurrentPage.Navigation.PushModalAsync(newNavPage, withAnimation);
            }
            else
                CurrentPage.Navigation.PushModalAsync(page, withAnimation);
        }

        /// <summary>
        /// Pops inside the top modal while it holds more than one page, else dismisses the modal
        /// and runs HandleOSBackNavigation; with no modal, pops the current tab only above its
        /// root, so at a tab root nothing happens.
        /// </summary>
        public void PopPage(bool animate = true)
        {
            if (ModalPresent)
            {
                // there is a modal on top, need to pop that first
				var mapToPop = CurrentPage.Navigation.ModalStack.Last();
                // The check is on the modal entry itself, which is the NavigationPage wrapper when
                // one was created, not its inner page.
                if (mapToPop is INoAnimationOnTransition)
                    animate = false;

				if (mapToPop.Navigation.NavigationStack.Count > 1)
                {
					mapToPop.Navigation.PopAsync(animate);
                }
                else
                {
                    CurrentPage.Navigation.PopModalAsync(animate);
                    HandleOSBackNavigation();
                }
            }
            else if (CurrentPage.Navigation.NavigationStack.Count > 1)
            {
                if (CurrentPage.Navigation.NavigationStack.Last() is INoAnimationOnTransition)
                    animate = false;
                ((NavigationPage)CurrentPage).PopAsync(animate);
            }
        }

        /// <summary>
        /// Runs only on Android, the second OnPlatform slot; the protected Page.OnAppearing is
        /// looked up by name through reflection so it can be invoked on another page.
        /// </summary>
        public void HandleOSBackNavigation()
        {
            Device.OnPlatform(null, () =>
            {
                // hide any open keyboard in the page that is popping from the stack
                try
                {
                    keyboardService.HideKeyboard();
                }
                catch (Exception)
                {
                    // A keyboard failure is logged and swallowed so the appearing notification
                    // below still runs.
                    this.Log().Info("CAUGHT KEYBOARD EXCEPTION");
                }

                MethodInfo onAppearingMethodInfo = typeof(Page).GetNonPublicMethod("OnAppearing");
                // More than one entry means a user modal is still showing; its inner page is
                // notified when it is a NavigationPage.
                if (Navigation.ModalStack.Count > 1)
                {
                    // notify the modal page that is now on top that it is appearing again
                    Page current = Navigation.ModalStack.Last();
                    var navCurrent = current as NavigationPage;
                    if (navCurrent != null)
                        current = ((NavigationPage)current).CurrentPage;
                    onAppearingMethodInfo.Invoke(current, null);
                }
                else if (Navigation.ModalStack.Count == 1)
                {
                    // With only the Android baseline entry left, this page's own override runs,
                    // which after the first appearing acts only when login should be offered.
                    OnAppearing();
                }
            });
        }

        public IReadOnlyList<Page> ModalStack => Navigation.ModalStack;

        public IReadOnlyList<Page> NavigationStack => CurrentPage.Navigation.NavigationStack;

        public Page DisplayedPage => CurrentPage;

        /// <summary>
        /// Same routing as PushPage but returns the push task; the modal branch is always animated.
        /// </summary>
        public Task PushPageAsync(Page page, PageModelBase model)
        {
            if (ModalPresent)
                return ((NavigationPage)Navigation.ModalStack.Last()).PushAsync(page);
            return ((NavigationPage)CurrentPage).PushAsync(page, !(page is INoAnimationOnTransition));
        }

        public Task PushModalPageAsync(Page page, PageModelBase model, bool requireNavigation, bool animate = true)
        {
            // Animation needs both the caller's flag and a page that is not
            // INoAnimationOnTransition.
            bool withAnimation = animate && !(page is INoAnimationOnTransition);
            if (!requireNavigation)
                return CurrentPage.Navigation.PushModalAsync(page, withAnimation);
            return CurrentPage.Navigation.PushModalAsync(new NavigationPage(page) { BarBackgroundColor = ColorPalette.NavBarBackground }, withAnimation);
        }

        /// <summary>
        /// Ignores modals and pops only the current tab, returning a completed task when it is
        /// already at its root.
        /// </summary>
        public Task PopPageAsync(bool animate = true)
        {
            if (CurrentPage.Navigation.NavigationStack.Count <= 1)
                return Task.CompletedTask;
            return ((NavigationPage)CurrentPage).PopAsync(animate && !(CurrentPage.Navigation.NavigationStack.Last() is INoAnimationOnTransition));
        }

        public Task PopToRootAsync(bool animate) => CurrentPage.Navigation.PopToRootAsync(animate);

        public async Task PopToPageAsync<TPage>(bool withTabSwitching)
        {
            // With tab switching, the first tab whose stack holds a TPage is shown and popped to it.
            var tab = withTabSwitching ? Children.FirstOrDefault(c => c.Navigation.NavigationStack.OfType<TPage>().Any()) ?? CurrentPage : CurrentPage;
            // Setting CurrentPage raises CurrentPageChanged, which sends analytics and updates
            // ActiveTab.
            CurrentPage = tab;
            // Pops unanimated until a TPage is on top, never below root; a stack holding no TPage
            // is left alone. E.g. [Root, A, TPage, B, C] pops C and B, then stops.
            while (tab.Navigation.NavigationStack.Count > 1 && !(tab.Navigation.NavigationStack.Last() is TPage)
                   && tab.Navigation.NavigationStack.OfType<TPage>().Any())
                await tab.Navigation.PopAsync(false);
        }

        public Task PopModalAsync(bool animate) => Navigation.PopModalAsync(animate);
        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (pageModel.ShouldLoginBeOffered)
            {
                // A placeholder tab keeps the NavigationPage casts valid while login runs;
                // waitingForFirstAppearing stays true, so tabs are built on a later appearing.
                Children.Add(new NavigationPage(new ContentPage()));
                pageModel.DoLoginSequenceCommand.Execute(null);
            }
            else if (waitingForFirstAppearing)
            {
                this.Log().Debug("MainTabsPage.OnAppearing");

                waitingForFirstAppearing = false;
                // If AllTabs is still null, the AllTabs handler builds the tabs when the list
                // arrives, since the flag is now cleared.
                if (pageModel.AllTabs != null)
                {
                    PopulateTabs();
                    this.Publish (new TabBarAppearingMessage ());
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            LogHost.Default.Debug("OnBackButtonPressed in MainTabsPage");
            // if at root of tab and not modal, offer exit application
            if (!ModalPresent && (CurrentPage.Navigation.NavigationStack.Count == 1))
            {
                // Returning true consumes the back press while the question is open; the app exits
                // only if the user picks OK.
                var task = DisplayAlert("Exit", "Exit the application?", "OK", "Cancel");
                task.ContinueWith(t =>
                {
                    if (task.Result)
                    {
                        lifecycleService.ExitApplication();
                    }
                });
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var orientation = device.Orientation;
            bool hasPortrait = orientation == Orientation.Portrait;
            bool isNowInPortrait = ((this.Height > this.Width));
            // Both the measured shape and the device report must differ from the stored state.
            // E.g. stored false, height 800, width 400, device Portrait: stored becomes true and a
            // message is sent; if the device still reports landscape, nothing happens.
            if (isNowInPortrait != isPortrait && hasPortrait != isPortrait)
            {
                isPortrait = isNowInPortrait;
                // The logged word comes from the device report, not from the measured size.
                this.Log().Debug("OnSizeAllocated: orientation change: {0}", hasPortrait ? "Portrait" : "Landscape");

                // always communicate orientation change, so child pages can respond to changes
                this.Publish(new OrientationChangeMessage(this.Height > this.Width));

                // if landscape then navigate to the map view without a drawer
                if (this.Width > this.Height)
                {
                    // Landscape redirects to the map without a drawer only after tabs exist.
                    if (!waitingForFirstAppearing)
                        pageModel.NavigateToMapDrawer<NoDrawerViewModel>(null, true);
                }
            }
        }

        void PopulateTabs()
        {
            this.Log().Debug("MainTabsPage.PopulateTabs");

            // Remembered so the same tab position can be reselected after rebuilding; it is -1
            // when there is no current page.
            int currentTabIndex = this.Children.IndexOf(this.CurrentPage);
            // if tabs already built, then update their current page instead
            if (this.Children.Count == pageModel.AllTabs.Count)
            {
                for (int i = 0; i < pageModel.AllTabs.Count; i++)
                {
                    var tab = pageModel.AllTabs[i];
                    var typeTab = PageModelBase.ResolveToPageType(tab.PageModelType);
                    // Compares the page type resolved for the tab's model with the type on top of
                    // that tab's stack, so a tab showing a pushed page of another type is replaced
                    // by a fresh root and loses its stack.
                    Type currentTabNavStackType = ((NavigationPage)Children[i]).CurrentPage.GetType();
                    if (typeTab != currentTabNavStackType)
                    {
                        Page newRootTabPage = PageModelBase.ResolveToPage(tab.PageModelType, null);
                        var newNavPage = new NavigationPage(newRootTabPage)
                        {
                            BarBackgroundColor = ColorPalette.NavBarBackground,
                            Title = tab.Title,
                            Icon = (FileImageSource)tab.Icon,
                            StyleId = tab.StyleId
                        };
                        // Hooked so pages popped from tab stacks get OnPagePopped.
                        newNavPage.Popped += OnNavigationPopped;
                        // Removing and inserting at the same index keeps the tab order.
                        Children.RemoveAt(i);
                        Children.Insert(i, newNavPage);
                    }
                }
            }
            else  // build tabs from scratch
            {
                // A count mismatch, including the login placeholder, discards every existing tab
                // and rebuilds them in AllTabs order.
                this.Children.Clear();
                foreach (var tab in pageModel.AllTabs)
                {
                    Page rootTabPage = PageModelBase.ResolveToPage(tab.PageModelType, null);
                    var newNavPage = new NavigationPage(rootTabPage)
                    {
                        BarBackgroundColor = ColorPalette.NavBarBackground,
                        Title = tab.Title,
                        Icon = (FileImageSource)tab.Icon,
                        StyleId = tab.StyleId
                    };
                    newNavPage.Popped += OnNavigationPopped;
                    this.Children.Add(newNavPage);
                }
            }
            // Reselecting raises CurrentPageChanged, resyncing ActiveTab with the restored index.
            if ((currentTabIndex < this.Children.Count) && (currentTabIndex > -1))
                this.CurrentPage = this.Children[currentTabIndex];
        }

        /// <summary>
        /// Only ContentPageBase pages are notified; other popped pages are ignored.
        /// </summary>
        void OnNavigationPopped(object sender, NavigationEventArgs e)
        {
            var page = e.Page as ContentPageBase;
            if (page != null)
                page.OnPagePopped();
        }
    }
}
