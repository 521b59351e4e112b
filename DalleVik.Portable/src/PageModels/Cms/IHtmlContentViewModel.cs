/*
 * Base for pieces of HTML content, exposing their markup as a read-only Value.
 */
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Cms
{
    public interface IHtmlContentViewModel : IBindableViewModel
    {
        string Value { get; }
    }
}
