using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Ivi.Polaris
{
    public interface IIviSynchronizer
    {
    }

    /// <summary>
    /// Copies models of type T between the phone and a display; the store callback gets the display copy and the phone copy.
    /// </summary>
    public interface IIviSynchronizer<T> : IIviSynchronizer
    {
        Task<bool> CopyItemToIvi(T item, string nameOnIvi, Func<T, T, Task<bool>> storeOnIvi);
        Task CopyItemsToPhone(IEnumerable<T> iviItems, Func<T, string> itemKey);
    }
}
