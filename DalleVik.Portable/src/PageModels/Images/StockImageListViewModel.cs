/*
 * Provides a list view model over stock images whose item type is a generic parameter, so each
 * item comes from an injected factory. A non-generic subclass fixes that type to
 * IStockImageItemViewModel.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Images
{
    /// <summary>
    /// Only narrows the item type and hands the factory to the generic base.
    /// </summary>
    public class StockImageListViewModel : StockImageListViewModel<IStockImageItemViewModel>,
                                           IStockImageListViewModel
    {
        public StockImageListViewModel(Func<IStockImageItemViewModel> itemViewModelFactory) : base(itemViewModelFactory) { }
    }

    public class StockImageListViewModel<TItemViewModel> : ListViewModelBase<StockImage, TItemViewModel>,
                                                           IStockImageListViewModel<TItemViewModel>
        where TItemViewModel : IStockImageItemViewModel
    {
        protected Func<TItemViewModel> ItemViewModelFactory { get; }
        public StockImageListViewModel(Func<TItemViewModel> itemViewModelFactory) => ItemViewModelFactory = itemViewModelFactory;
        /// <summary>
        /// The factory is called once for each item view model the base list asks for.
        /// </summary>
        protected override TItemViewModel CreateItemViewModel() => ItemViewModelFactory.Invoke();
    }
}
