/*
 * Builds the same wrapped document as its base but appends a style block to the head. The style
 * makes images fit the width, clears page margins and padding, sets a transparent background and
 * gives the body a Helvetica font.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Services.Contentful;

namespace DalleVik.Portable.PageModels.Cms
{
    public class RideCommandPlusActivationSuccessCmsContentViewModel
        : HtmlCmsContentViewModel, IRideCommandPlusActivationSuccessCmsContentViewModel
    {
        public RideCommandPlusActivationSuccessCmsContentViewModel(
            IContentfulService contentfulService,
            Func<IStaticHtmlContentViewModel> staticHtmlContentFactory,
            Func<IHtmlContentTagWrapperViewModel> htmlContentTagWrapperFactory,
            Func<IListHtmlContentViewModel> listHtmlContentFactory)
            : base(
                contentfulService,
                staticHtmlContentFactory,
                htmlContentTagWrapperFactory,
                listHtmlContentFactory)
        {
        }

        protected override async Task<IListHtmlContentViewModel> CreateHeadContentAsync()
        {
            // Calling the base first keeps the viewport meta ahead of the style block in the
            // head's output order.
            var headContent = await base.CreateHeadContentAsync();
            var styleContent = StaticHtmlContentFactory();
            styleContent.Value =
                "<style>img{max-width: 100%} html,body{background: transparent;margin:0px; padding:0px;} body{font-family: Helvetica; background: transparent;}</style>";
            headContent.Add(styleContent);

            return headContent;
        }
    }
}
