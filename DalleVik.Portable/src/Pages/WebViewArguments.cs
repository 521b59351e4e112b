/*
 * Holds settings for a web view: title, URL, share URL, and whether the share and back buttons
 * show.
 */
namespace DalleVik.Portable
{
    public class WebViewArguments
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public string ShareUrl { get; set; }

        public bool ShowShareButton { get; set; }

        public bool ShowBackButton { get; set; }
    }
}
