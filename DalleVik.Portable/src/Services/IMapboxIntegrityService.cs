using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Checks the Mapbox offline cache and repairs it if it is damaged; returns the outcome.
    /// </summary>
    public interface IMapboxIntegrityService
    {
        Task<bool> VerifyAndRepairMapboxCache();

        // Debug option to make the Mapbox cache corrupt to test integrity checks
        void MakeMapboxCacheCorrupt();
    }
}
