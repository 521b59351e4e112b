/*
 * A change-notifying collection with a debug name and a way to unsubscribe.
 */
using System.Collections.Specialized;

namespace DalleVik.Portable.Models
{
    public interface IBoundCollection : INotifyCollectionChanged
    {
        string DebugName { get; set; }

        void Unsubscribe();
    }
}
