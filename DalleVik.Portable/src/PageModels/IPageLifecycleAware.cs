/*
 * Async hooks a page model receives when its page appears or disappears.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public interface IPageLifecycleAware
    {
        Task OnAppearing();
        Task OnDisappearing();
    }
}
