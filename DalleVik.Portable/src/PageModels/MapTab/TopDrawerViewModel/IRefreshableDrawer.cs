/*
 * A drawer that reloads its content asynchronously from supplied data of type T.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel
{
    public interface IRefreshableDrawer<T>
    {
        Task RefreshAsync(T data);
    }
}
