// Stand-in for Rg.Plugins.Popup.Services.PopupNavigation: keeps the popup stack and writes each shown/closed popup to the console in place of the screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack;

        /// <summary>
        /// animate is ignored here, and the returned task has already completed. In the library the
        /// task completes only after the popup's animation has run.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already.");
            stack.Add(page);
            Console.WriteLine($"[popup] shown: {page.GetType().Name} {page.Title}");
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new InvalidOperationException("No page in the popup stack.");
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            Console.WriteLine($"[popup] closed: {page.GetType().Name} {page.Title}");
            page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}
