/*
 * Uses the base HTML loading and wrapping unchanged. It only adds its own interface, so callers
 * can depend on that interface while getting the same head, body and root style as the base.
 */
using System;
using DalleVik.Portable.Services.Contentful;

namespace DalleVik.Portable.PageModels.Cms
{
    public class RideCommandPlusSubscriptionCmsContentViewModel
        : HtmlCmsContentViewModel, IRideCommandPlusSubscriptionCmsContentViewModel
    {
        public RideCommandPlusSubscriptionCmsContentViewModel(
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
    }
}
