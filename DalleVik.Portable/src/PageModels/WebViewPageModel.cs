using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Splat;
using DalleVik.Portable.Services.Share;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Web view page model.
    /// </summary>
    public class WebViewPageModel : PageModelBase
    {
        private IExternalShareService shareService;

        /// <summary>
        /// Initialises a new instance of the <see cref="WebViewPageModel"/> class.
        /// </summary>
        public WebViewPageModel(IExternalShareService shareService)
        {
            this.shareService = shareService;
        }

        private WebViewArguments webViewArguments;

        /// <summary>
        /// Gets the web view arguments.
        /// </summary>
        /// <value>The web view arguments.</value>
        public WebViewArguments WebViewArguments
        {
            get => webViewArguments;
            set
            {
                if (Equals(webViewArguments, value))
                {
                    return;
                }

                webViewArguments = value;

                RaisePropertyChanged(nameof(WebViewArguments));
            }
        }

        private CommandEx shareCommand;

        /// <summary>
        /// The command to execute when the share button is clicked.
        /// </summary>
        /// <value>The share command.</value>
        public CommandEx ShareCommand
        {
            get => shareCommand;
            private set
            {
                if (Equals(shareCommand, value))
                {
                    return;
                }

                shareCommand = value;
                RaisePropertyChanged(nameof(ShareCommand));
            }
        }

        /// <summary>
        /// Created on the first read and reused afterwards.
        /// </summary>
        private CommandEx backCommand;

        /// <summary>
        /// Back command.
        /// </summary>
        /// <value>The back command.</value>
        public CommandEx BackCommand => backCommand ?? (backCommand = new CommandEx(async () => { await GoBack(false); }));

        /// <summary>
        /// Processing done after a page is navigated to and before being displayed.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        /// <param name="parameter">The first parameter.</param>
        public override Task OnNavigatingTo(object parameter)
        {
            // Anything other than WebViewArguments, null included, clears both the arguments and
            // the share command.
            if (parameter is WebViewArguments args)
            {
                this.WebViewArguments = args;

                // A non-empty ShareUrl takes precedence over Url; with neither, no share command
                // is offered.
                var shareUrl = this.WebViewArguments.Url;
                if (!string.IsNullOrEmpty(this.WebViewArguments.ShareUrl))
                {
                    shareUrl = this.WebViewArguments.ShareUrl;
                }

                if (!string.IsNullOrEmpty(shareUrl))
                {
                    // shareUrl is fixed now, while Title is read from the property each time the
                    // command runs.
                    this.ShareCommand = new CommandEx(() =>
                    {
                        this.shareService.Share(this.WebViewArguments.Title, shareUrl);

                        // The shared URL goes with the analytics event under the key URL.
                        var tags = new Dictionary<string, string> { { "URL", shareUrl } };
                        App.Localytics.TagEvent(AnalyticsEventTags.Other.WebViewSharedUrl, tags);
                    });
                }
                else
                {
                    this.Log().Warn("The web view arguments passed does not contain a URL for sharing; setting command to null.");
                    // A null command leaves the binding with no share action.
                    this.ShareCommand = null;
                }
            }
            else
            {
                this.Log().Warn($"No web view arguments were passed to the page; setting values to null.  Parameter passsed='{parameter}'");
                this.WebViewArguments = null;
                this.ShareCommand = null;
            }

            return Task.CompletedTask;
        }
    }
}
