/*
 * HTML content with a writable Value, which uses new to hide the inherited read-only Value.
 */
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Cms
{
    public interface IStaticHtmlContentViewModel
        : IHtmlContentViewModel,
            IBindableViewModel
    {
        new string Value { get; set; }
    }
}
