/*
 * Login and token contract: LoginAsync returns an AuthLoginResult for a seed email,
 * RefreshAccessToken returns a string from a refresh token, and HasTokenExpired checks
 * synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IOidcClient
    {
        Task<AuthLoginResult> LoginAsync(string seedEmailAddress, bool forceLogin = false, CancellationToken cancellationToken = default);
        Task<string> RefreshAccessToken(string refreshToken, CancellationToken cancellationToken = default);
        bool HasTokenExpired(string token);
    }
}
