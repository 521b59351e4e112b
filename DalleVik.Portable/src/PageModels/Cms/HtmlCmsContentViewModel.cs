/*
 * Loads an HTML fragment by id from the content service and wraps it in a full html document built
 * from composable view models. LoadByCmsIdAsync fetches the fragment and passes it to
 * WrapHtmlAsync, which calls CreateHtmlAsync. That builds a head wrapper around a meta tag and a
 * body wrapper around the fragment, lists the two, and wraps the list in an html tag. Each Create
 * step is virtual, so subclasses can add to the head or the body. Every factory result is
 * configured and placed at one spot in the tree, so a factory that shared one instance across
 * calls would overwrite earlier settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Services.Contentful;

namespace DalleVik.Portable.PageModels.Cms
{
    public class HtmlCmsContentViewModel : HtmlContentTagWrapperViewModel, IHtmlCmsContentViewModel
    {
        protected IContentfulService ContentfulService { get; }

        protected Func<IStaticHtmlContentViewModel> StaticHtmlContentFactory { get; }

        protected Func<IHtmlContentTagWrapperViewModel> HtmlContentTagWrapperFactory { get; }

        protected Func<IListHtmlContentViewModel> ListHtmlContentFactory { get; }


        /// <summary>
        /// Every dependency is required, and they are checked in parameter order, so the first null
        /// one throws ArgumentNullException.
        /// </summary>
        public HtmlCmsContentViewModel(
            IContentfulService contentfulService,
            Func<IStaticHtmlContentViewModel> staticHtmlContentFactory,
            Func<IHtmlContentTagWrapperViewModel> htmlContentTagWrapperFactory,
            Func<IListHtmlContentViewModel> listHtmlContentFactory)
        {
            ContentfulService = contentfulService
                                ?? throw new ArgumentNullException(nameof(contentfulService));

            StaticHtmlContentFactory = staticHtmlContentFactory
                                       ?? throw new ArgumentNullException(nameof(staticHtmlContentFactory));

            HtmlContentTagWrapperFactory = htmlContentTagWrapperFactory
                                           ?? throw new ArgumentNullException(nameof(htmlContentTagWrapperFactory));

            ListHtmlContentFactory = listHtmlContentFactory
                                     ?? throw new ArgumentNullException(nameof(listHtmlContentFactory));
        }

        public virtual async Task LoadByCmsIdAsync(string cmsId)
        {
            // A null or empty id is ignored, and InnerHtml keeps its previous value.
            if (string.IsNullOrEmpty(cmsId))
                return;

            try
            {
                var cmsContent =
                    await ContentfulService.GetHtmlContentByIdAsync(cmsId);

                // Empty content also keeps the previous InnerHtml. This instance never sets Tag,
                // so its own Value is just the generated document's markup, passed through
                // unwrapped.
                if (!string.IsNullOrEmpty(cmsContent))
                    InnerHtml = await WrapHtmlAsync(cmsContent);
            }
            catch (Exception ex)
            {
                // Any failure, including one raised while wrapping, is rethrown as
                // DalleVikException with the id stored under the key "CMS Id".
                throw new DalleVikException("Failed to load Html content", ex,
                    new Dictionary<string, object> { { "CMS Id", cmsId } }, null);
            }
        }

        /// <summary>
        /// This is an extension point between loading and building; the base just forwards to
        /// CreateHtmlAsync.
        /// </summary>
        protected virtual async Task<IHtmlContentViewModel> WrapHtmlAsync(string innerContent)
        {
            return await CreateHtmlAsync(innerContent);
        }

        /// <summary>
        /// Example: the fragment &lt;p&gt;Hi&lt;/p&gt; renders as an html element with the style
        /// attribute. It contains a head element around the meta line and a body element around
        /// &lt;p&gt;Hi&lt;/p&gt;, with each element's content on its own lines.
        /// </summary>
        protected virtual async Task<IHtmlContentTagWrapperViewModel> CreateHtmlAsync(string innerContent)
        {
            var head = await CreateHeadAsync();
            var body = await CreateBodyAsync(innerContent);

            // The head is added before the body, and this fixes their output order because the
            // list renders items in insertion order.
            var innerHtmlViewModel = ListHtmlContentFactory();
            innerHtmlViewModel.Add(head);
            innerHtmlViewModel.Add(body);

            var html = HtmlContentTagWrapperFactory();
            html.Tag = "html";
            html.InnerHtml = innerHtmlViewModel;
            // Adds a fixed background colour as an inline style on the root element.
            html.AddOrUpdateAttribute("style", "background-color: #EBEBEB;");

            return html;
        }

        protected virtual async Task<IHtmlContentTagWrapperViewModel> CreateBodyAsync(string content)
        {
            var bodyContent = await CreateBodyContentAsync(content);

            var body = HtmlContentTagWrapperFactory();
            body.Tag = "body";
            body.InnerHtml = bodyContent;

            return body;
        }

        protected virtual Task<IStaticHtmlContentViewModel> CreateBodyContentAsync(string content)
        {
            // The raw fragment is wrapped unchanged and inserted verbatim into the body.
            var bodyContent = StaticHtmlContentFactory();
            bodyContent.Value = content;

            return Task.FromResult(bodyContent);
        }

        protected virtual async Task<IHtmlContentTagWrapperViewModel> CreateHeadAsync()
        {
            var head = HtmlContentTagWrapperFactory();
            head.Tag = "head";
            head.InnerHtml = await CreateHeadContentAsync();

            return head;
        }

        /// <summary>
        /// The head content is returned as a list so that subclasses can append more head items
        /// after the meta tag, as the activation-success view model does with a style block.
        /// </summary>
        protected virtual async Task<IListHtmlContentViewModel> CreateHeadContentAsync()
        {
            var headContent = ListHtmlContentFactory();

            var headMetaContent = await CreateHeadMetaContentAsync();
            headContent.Add(headMetaContent);

            return headContent;
        }

        /// <summary>
        /// The viewport meta fixes the scale at 1.0 and turns off user zoom for the rendered page.
        /// </summary>
        protected virtual Task<IHtmlContentViewModel> CreateHeadMetaContentAsync()
        {
            var headMetaContent = StaticHtmlContentFactory();
            headMetaContent.Value =
                "<meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no'>";
            return Task.FromResult((IHtmlContentViewModel) headMetaContent);
        }
    }
}
