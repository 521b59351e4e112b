/*
 * A contract for objects that set themselves up through one awaitable call.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Models
{
    public interface IInitializeAsync
    {
        Task InitializeAsync();
    }
}
