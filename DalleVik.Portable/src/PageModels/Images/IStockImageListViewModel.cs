/*
 * Names list view model contracts for stock images: a generic one for any IStockImageItemViewModel
 * type, and a plain one fixed to that interface. Neither adds members.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Images
{
    public interface IStockImageListViewModel<TItemViewModel> : IListViewModel<StockImage, TItemViewModel>
        where TItemViewModel : IStockImageItemViewModel
    {
    }

    public interface IStockImageListViewModel : IStockImageListViewModel<IStockImageItemViewModel>
    {
    }
}
