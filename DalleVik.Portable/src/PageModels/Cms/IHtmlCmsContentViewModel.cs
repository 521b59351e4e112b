/*
 * HTML content view model that loads its content asynchronously by CMS id.
 */
using System.Threading.Tasks;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Cms
{
    public interface IHtmlCmsContentViewModel
        : IHtmlContentViewModel,
        IBindableViewModel
    {
        Task LoadByCmsIdAsync(string cmsId);
    }
}
