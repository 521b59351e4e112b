/*
 * GetAppConfigValues returns a bare Task, so no values come back to the caller.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IRemoteAppConfigService
    {
        Task GetAppConfigValues();
    }
}
