// Stands in for what Xamarin.Forms' Android renderers do as pages come and go on screen: each page shown is laid out at the screen's size, the tabbed renderer sends Disappearing to the tab it leaves and Appearing to the tab it shows, the navigation renderer does the same on each push and pop, the flyout renderer for its two pages, and each view with an exported renderer gets it (SetElement) when it is added to a page on screen.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    static class Screen
    {
        static readonly ConditionalWeakTable<Element, object> followed = new ConditionalWeakTable<Element, object>();
        static Context context;
        static INavigation modals;

        /// <summary>Follows the application's pages from now on: its main page, the modal stack given, and what is added under them.</summary>
        internal static void Start(Application application, INavigation navigation, Context activity)
        {
            (context, modals) = (activity, navigation);
            application.DescendantAdded += (_, e) => Added(e.Element);
            application.PropertyChanging += (_, e) => { if (e.PropertyName == nameof(Application.MainPage)) Disappear(application.MainPage); };
            application.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Application.MainPage)) { Follow(application.MainPage); Appear(application.MainPage); } };
            Follow(application.MainPage);
        }

        /// <summary>A modal page shown over the others: followed as the main page is.</summary>
        internal static void Modal(Page modal)
        {
            if (followed.TryGetValue(modal, out _))
                return;
            modal.DescendantAdded += (_, e) => Added(e.Element);
            Follow(modal);
        }

        /// <summary>The page shown: renderers for its views, its layout at the screen's size, then Appearing (Xamarin.Forms passes it on to the current page of a tabbed or navigation page; the flyout renderer sends it to both of its pages).</summary>
        internal static void Appear(Page page)
        {
            if (page == null)
                return;
            Render(page);
            Layout(page);
            ((IPageController)page).SendAppearing();
            if (page is FlyoutPage flyout)
            {
                Appear(flyout.Flyout);
                Appear(flyout.Detail);
            }
        }

        internal static void Disappear(Page page)
        {
            if (page == null)
                return;
            ((IPageController)page).SendDisappearing();
            if (page is FlyoutPage flyout)
            {
                Disappear(flyout.Flyout);
                Disappear(flyout.Detail);
            }
        }

        /// <summary>Lays the page and the pages it shows out at the screen's size in device-independent units, as their renderers do (a flyout page's gives it to both of its pages).</summary>
        internal static void Layout(Page page)
        {
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            if (page is FlyoutPage flyout)
                flyout.FlyoutBounds = flyout.DetailBounds = screen;
            page.Layout(screen);
            foreach (var shown in Shown(page))
                Layout(shown);
        }

        static void Added(Element element)
        {
            if (element is Page page)
                Follow(page);
            else if (element is View view && OnScreen(view, false))
                Render(view);
        }

        /// <summary>Sends the page changes of tabbed, navigation and flyout pages on to the pages they show and hide, while they are shown on top.</summary>
        static void Follow(Page page)
        {
            if (page == null || followed.TryGetValue(page, out _))
                return;
            followed.Add(page, null);
            switch (page)
            {
                case MultiPage<Page> tabs:
                    tabs.PropertyChanging += (_, e) => { if (e.PropertyName == nameof(tabs.CurrentPage) && OnScreen(tabs, true)) Disappear(tabs.CurrentPage); };
                    tabs.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(tabs.CurrentPage) && OnScreen(tabs, true)) Appear(tabs.CurrentPage); };
                    break;
                case NavigationPage navigation:
                    navigation.Pushed += (_, e) =>
                    {
                        if (!OnScreen(navigation, true))
                            return;
                        var stack = navigation.Navigation.NavigationStack;
                        Disappear(stack.Count > 1 ? stack[stack.Count - 2] : null);
                        Appear(e.Page);
                    };
                    navigation.Popped += (_, e) => { if (OnScreen(navigation, true)) { Disappear(e.Page); Appear(navigation.CurrentPage); } };
                    navigation.PoppedToRoot += (_, e) =>
                    {
                        if (!OnScreen(navigation, true))
                            return;
                        foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                            Disappear(popped);
                        Appear(navigation.CurrentPage);
                    };
                    break;
                case FlyoutPage flyout:
                    flyout.PropertyChanging += (_, e) => { if (e.PropertyName is nameof(flyout.Detail) or nameof(flyout.Flyout) && OnScreen(flyout, true)) Disappear(e.PropertyName == nameof(flyout.Detail) ? flyout.Detail : flyout.Flyout); };
                    flyout.PropertyChanged += (_, e) => { if (e.PropertyName is nameof(flyout.Detail) or nameof(flyout.Flyout) && OnScreen(flyout, true)) Appear(e.PropertyName == nameof(flyout.Detail) ? flyout.Detail : flyout.Flyout); };
                    break;
            }
            foreach (var child in page.LogicalChildren.OfType<Page>().ToList())
                Follow(child);
        }

        /// <summary>The pages a page shows: the current one of a tabbed or navigation page, both of a flyout page.</summary>
        static IEnumerable<Page> Shown(Page page) => (page switch
        {
            FlyoutPage flyout => new[] { flyout.Flyout, flyout.Detail },
            MultiPage<Page> tabs => new[] { tabs.CurrentPage },
            NavigationPage navigation => new[] { navigation.CurrentPage },
            _ => new Page[0],
        }).Where(p => p != null);

        /// <summary>Whether the element is on a page shown: in the modal stack, or on top of it only.</summary>
        static bool OnScreen(Element element, bool onTop)
        {
            for (; element.Parent is Element parent && !(parent is Application); element = parent)
                if (element is Page page && parent is Page container && !Shown(container).Contains(page))
                    return false;
            var stack = modals?.ModalStack;
            return stack != null && (onTop ? stack.LastOrDefault() == element : stack.Contains(element));
        }

        /// <summary>Creates the exported renderer of each view under the element that has none yet, on the pages it shows (a layout with effects gets
        /// the default one, its native view being the container its platform effects attach to); each of those pages is platform-enabled, as its
        /// renderer makes it (the page dialogs it asked for till then are shown).</summary>
        internal static void Render(Element element)
        {
            if (element is Page shown)
                ((IVisualElementController)shown).IsPlatformEnabled = true;
            if (element is View view && Platform.GetRenderer(view) == null && (Registrar.Registered.GetHandlerType(view.GetType()) != null || view is Layout && view.Effects.Count > 0))
                Platform.CreateRendererWithContext(view, context);
            foreach (var child in element.LogicalChildren.ToList())
                if (!(child is Page page) || element is Page container && Shown(container).Contains(page))
                    Render(child);
        }
    }
}
