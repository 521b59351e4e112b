/*
 * Bindable wrapper around a single item. SetItem assigns the item, and the wrapper can be compared
 * with a raw item.
 */
using System;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Base
{
    public interface IItemViewModel<TItem>
        : IBindableViewModel,
            IEquatable<TItem>
    {
        void SetItem(TItem item);
    }
}
