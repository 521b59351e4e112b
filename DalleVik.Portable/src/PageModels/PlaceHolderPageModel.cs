/*
 * Holds a page's title and content text for binding, filling them from navigation parameters when
 * the page is shown and falling back to fixed defaults otherwise. Both setters raise change
 * notifications only on an actual ordinal change, and a lazily created command shows a "Foo" alert
 * through the inherited dialog service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DalleVik.Portable.PageModels
{
    using System.Reactive.Linq;
    using System.Threading.Tasks;

    public class PlaceHolderPageModel
        : PageModelBase
    {
        private CommandEx chooseFooCommand;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string someContent;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string title;

        public PlaceHolderPageModel()
        {
        }

        public string SomeContent
        {
            get
            {
                return this.someContent;
            }

            set
            {
                // Ordinal comparison means a case-only difference still counts as a change and
                // raises the notification.
                if (string.Equals(this.someContent, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.someContent = value;

                this.RaisePropertyChanged("SomeContent");
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                if (string.Equals(this.title, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.title = value;

                this.RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Created on first access and cached, so bindings get the same instance each time.
        /// </summary>
        public CommandEx ChooseFooCommand =>
            this.chooseFooCommand ??
            (this.chooseFooCommand =
                new CommandEx(() => { this.DialogService.Alert("Foo", null, null); }, "ChooseFooCommand"));

        protected async override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            var dictionary = navEventArgs.Parameter as Dictionary<string, string>;
            // When a parameter is present, it is expected to be a string dictionary holding both
            // "Content" and "Title" keys.
            if (navEventArgs.Parameter != null)
            {
                this.SomeContent = dictionary["Content"];
                this.Title       = dictionary["Title"];
            }
            else
            {
                this.SomeContent = "Default content";
                this.Title       = "Title";
            }

            await Task.Delay(0);
        }
    }
}
