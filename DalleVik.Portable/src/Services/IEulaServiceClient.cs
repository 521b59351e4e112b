/*
 * Contract fetching EULA data as EulaDto, by version string or as the current version, with
 * optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.DTOs;

namespace DalleVik.Portable.Services
{
    public interface IEulaServiceClient
    {
        Task<EulaDto> GetEula(string version, CancellationTokenSource tokenSource = null);
        Task<EulaDto> GetCurrentVersion(CancellationTokenSource tokenSource = null);
    }
}
