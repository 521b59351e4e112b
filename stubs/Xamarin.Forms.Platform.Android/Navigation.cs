// Stands in for the Android platform's app-level navigation (modal pages over the main page); as the app's code reads it on Android, the main page counts as the first entry of the modal stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    sealed class PlatformNavigation : INavigation
    {
        readonly Application application;
        readonly List<Page> modals = new List<Page>();

        public PlatformNavigation(Application application) { this.application = application; }

        public IReadOnlyList<Page> ModalStack => new[] { application.MainPage }.Concat(modals).ToList();
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);
        public Task PushModalAsync(Page modal, bool animated)
        {
            Screen.Disappear(ModalStack.Last());
            modals.Add(modal);
            Screen.Modal(modal);
            Screen.Appear(modal);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated)
        {
            if (modals.Count == 0)
                return Task.FromResult<Page>(null);
            var modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            Screen.Disappear(modal);
            Screen.Appear(ModalStack.Last());
            return Task.FromResult(modal);
        }

        /// <summary>The back button: an open drawer closes; else the top page handles it (a navigation page pops), else the top modal page is popped.</summary>
        public bool SendBackButtonPressed()
        {
            var top = ModalStack.Last();
            if (top is FlyoutPage flyout && flyout.IsPresented)
                flyout.IsPresented = false;
            else if (!top.SendBackButtonPressed())
            {
                if (modals.Count == 0)
                    return false;
                PopModalAsync();
            }
            return true;
        }

        static Exception Unsupported(string name) => new InvalidOperationException(name + " is not supported globally on Android, please use a NavigationPage.");
        public void InsertPageBefore(Page page, Page before) => throw Unsupported(nameof(InsertPageBefore));
        public Task<Page> PopAsync() => throw Unsupported(nameof(PopAsync));
        public Task<Page> PopAsync(bool animated) => throw Unsupported(nameof(PopAsync));
        public Task PopToRootAsync() => throw Unsupported(nameof(PopToRootAsync));
        public Task PopToRootAsync(bool animated) => throw Unsupported(nameof(PopToRootAsync));
        public Task PushAsync(Page page) => throw Unsupported(nameof(PushAsync));
        public Task PushAsync(Page page, bool animated) => throw Unsupported(nameof(PushAsync));
        public void RemovePage(Page page) => throw Unsupported(nameof(RemovePage));
    }
}
