/*
 * Shows the login or sign-up UI and returns the resulting AuthState, with an optional seed email
 * and cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface ILoginUIService
    {
        Task<AuthState> DisplayLoginUi(bool isSignUp = false, string seedEmailAddress = null, bool forceLogin = false, bool isReauth = false, CancellationToken cancellationToken = default(CancellationToken));
    }
}
