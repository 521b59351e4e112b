/*
 * Page model that shows over-the-air update content. It fetches HTML by id from the Contentful
 * service when the page loads. The HTML is wrapped in a small mobile-friendly document and exposed
 * as a web view source for binding.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.Services.Contentful;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels.Notifications
{
	public class OTAUpdatePageModel : PageModelBase, IEnableLogger
    {
        private readonly IContentfulService contentfulService;
        private HtmlWebViewSource content;
        private string title;

        public HtmlWebViewSource Content
        {
            get => content;
            set
            {
                if (Equals(content, value))
                {
                    return;
                }

                content = value;

                RaisePropertyChanged();
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (String.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;

                RaisePropertyChanged();
            }
        }

        public OTAUpdatePageModel(IContentfulService contentfulService)
        {
            this.contentfulService = contentfulService;
        }

        /// <summary>
        /// Only a non-blank string parameter triggers a fetch. Any other parameter leaves Content
        /// as it was, and a failed fetch propagates out of OnLoading.
        /// </summary>
        public override async Task OnLoading(object parameters = null)
        {
            if (parameters is string id && !string.IsNullOrWhiteSpace(id))
            {
                var htmlSource = new HtmlWebViewSource();

                htmlSource.Html = WrapHtml(await contentfulService.GetHtmlContentByIdAsync(id));

                Content = htmlSource;
            }
        }

        /// <summary>
        /// The doubled braces in the interpolated string produce literal CSS braces, which scale
        /// images to the view width and set the body font.
        /// </summary>
        string WrapHtml(string inner)
        {
            return $"<header><meta name='viewport' content='width=device-width, initial-scale = 1.0, maximun-scale=1.0, minimun-scale=1.0, user-scalable=no'><style>img{{max-width: 100%}} body{{font-family: Helvetica;}}</style></header><html><body>{inner}</body></html>";
        }
    }
}
