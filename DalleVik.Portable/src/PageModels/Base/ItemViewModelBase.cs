namespace DalleVik.Portable.PageModels.Base
{
    /// <summary>
    /// Provides the base implementation for view model classes that meant to be items on a list.
    /// </summary>
    /// <typeparam name="TItem">The model type the item view model will be working.</typeparam>
    public abstract class ItemViewModelBase<TItem> : BindableViewModelBase, IItemViewModel<TItem>
    {
        /// <summary>
        /// Sets the item.
        /// </summary>
        /// <param name="item">The model represented by the view model.</param>
        public abstract void SetItem(TItem item);

        /// <summary>
        /// Equalses the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if the target item represents the same model otherwise <c>false</c>.</returns>
        public abstract bool Equals(TItem item);
    }
}
