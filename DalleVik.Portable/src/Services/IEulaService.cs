/*
 * Contract for the license agreement: read the last saved one, record agreement to a version, and
 * decide or run the check.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IEulaService
    {
        Task<Eula> GetLastSavedEula();
        Task AgreeToEula(string version);
        bool PromptForEulaAgreement();
        Task PerformEulaCheck(bool skipLastCheck = false);
        Task<bool> IsEulaCheckNeeded();
    }
}
