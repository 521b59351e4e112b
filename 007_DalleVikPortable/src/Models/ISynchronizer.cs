using System.Threading.Tasks;

namespace DalleVik.Portable.Models
{
    /// <summary>Synchronizes all of the signed-in user's data with the servers.</summary>
    public interface ISynchronizer
    {
        Task<bool> SynchronizeAll();
    }
}
