using System.Threading.Tasks;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// A storage component that has the ability to wipe it's stored data
    /// </summary>
    public interface IWipeable
    {
        /// <summary>
        /// Remove all stored data, clear caches, connections, etc.
        /// </summary>
        Task Wipe();
    }
}
