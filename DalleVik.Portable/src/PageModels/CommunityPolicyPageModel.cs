/*
 * Shows the community policy as HTML in a web view. When the page is navigated to, it uses a
 * CommunityPolicy passed as the parameter, or otherwise fetches one from the community service on
 * a background thread. The policy's Markdown text is converted with CommonMark, wrapped in a small
 * HTML shell and published through WebviewSource, whose change notification updates the bound
 * view. If no policy is available, a localized error string is shown in the same wrapper instead.
 */
using CommonMark;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System.Threading.Tasks;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class CommunityPolicyPageModel : PageModelBase
    {
        /// <summary>
        /// The {0} slot receives either the converted HTML or the error string. The viewport meta
        /// caps the zoom at 1, and the doubled quotes are literal quotes inside this verbatim
        /// string.
        /// </summary>
        private const string WebViewSourceWrapper = @"<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/><div style=""font-family: Arial, 'Helvetica Neue', Helvetica, sans-serif; margin: 10px 10px;"">{0}</div>";
        private readonly ICommunityServiceClient communityServiceClient;
        private readonly IThreadInvocationHelper threadHelper;
        private HtmlWebViewSource webviewSource;

        public CommunityPolicyPageModel(
            ICommunityServiceClient communityServiceClient,
            IThreadInvocationHelper threadHelper
        )
        {
            this.communityServiceClient = communityServiceClient;
            this.threadHelper = threadHelper;
        }

        public HtmlWebViewSource WebviewSource
        {
            get => webviewSource;
            set
            {
                if (Equals(webviewSource, value))
                {
                    return;
                }

                webviewSource = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A new command is built on every read of the property.
        /// </summary>
        public CommandEx DoneCommand => new CommandEx(async () => await GoBack(false));

        public override Task OnNavigatingTo(object parameter)
        {
            // The work is not awaited, so navigation finishes at once and WebviewSource is filled
            // in later from the background delegate.
            threadHelper.InvokeOnBackgroundThread(async () =>
            {
                CommunityPolicy policy = null;
                if (parameter is CommunityPolicy policyParameter)
                {
                    policy = policyParameter;
                }
                else
                {
                    try
                    {
                        // Only non-network exceptions are caught and logged here; network
                        // exceptions are not caught by this handler.
                        policy = await communityServiceClient.GetCommunityPolicy();
                    }
                    catch (System.Exception ex) when(!ex.IsNetworkException())
                    {
                        this.Log().Error(ex, "Could not retrieve community policy.");
                    }
                }

                // The policy stays null after a logged failure, so this branch falls back to the
                // error text.
                var convertedString =
                    policy != null
                        ? CommonMarkConverter.Convert(policy.Text)
                        : StringResources.CommunityPreviewPostCommunityPolicyErrorLoading;

                WebviewSource = new HtmlWebViewSource()
                {
                    Html = string.Format(WebViewSourceWrapper, convertedString)
                };
            }).Forget();

            return Task.CompletedTask;
        }
    }
}
