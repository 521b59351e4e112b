/*
 * A page initialized later and asynchronously: it exposes its state, a loaded flag, a load
 * priority and the call that initializes it.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Pages
{
    public interface ILazyInitializeAsync
    {
        LazyInitializeState LazyInitializeState { get; set; }

        bool IsLoaded { get; }

        int LoadPriority { get; }

        Task<bool> InitializeAsync();
    }
}
