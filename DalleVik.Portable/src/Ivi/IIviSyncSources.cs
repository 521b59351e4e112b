using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Ivi
{
    /// <summary>
    /// A display the phone can read models of type T from.
    /// </summary>
    public interface IDownSyncSource<T>
    {
        bool IsConnected { get; }
        string LogTag { get; }
        Task<List<T>> GetModels(bool summaryDataOnly = false);
        string GetItemKey(T item);
    }

    /// <summary>
    /// A display the phone can write models of type T to.
    /// </summary>
    public interface IUpSyncSource<T>
    {
        bool IsConnected { get; }
        string LogTag { get; }
        Task<IEnumerable<string>> GetTakenNames();
        Task<bool> StoreModel(T iviCopy, T phoneCopy);
    }
}
