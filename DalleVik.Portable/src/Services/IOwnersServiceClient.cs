/*
 * Single-call contract: SetReferrer returns a bool and can be cancelled through an optional token
 * source.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IOwnersServiceClient
    {
        Task<bool> SetReferrer(CancellationTokenSource tokenSource = null);
    }
}
