/*
 * Wraps inner HTML content in a named tag. Its attributes can be added, updated, removed or
 * checked by name.
 */
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Cms
{
    public interface IHtmlContentTagWrapperViewModel
        : IHtmlContentViewModel,
            IBindableViewModel
    {
        string Tag { get; set; }

        IHtmlContentViewModel InnerHtml { get; set; }

        void AddOrUpdateAttribute(string attrName, string attrVal);

        void RemoveAttribute(string attrName);

        bool ContainsAttribute(string attrName);
    }
}
