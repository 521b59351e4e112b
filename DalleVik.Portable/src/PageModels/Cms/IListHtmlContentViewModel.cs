/*
 * HTML content composed of child content pieces that can be added or removed.
 */
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Cms
{
    public interface IListHtmlContentViewModel
        : IHtmlContentViewModel,
            IBindableViewModel
    {
        void Add(IHtmlContentViewModel content);

        void Remove(IHtmlContentViewModel content);
    }
}
