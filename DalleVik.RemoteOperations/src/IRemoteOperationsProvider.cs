/*
 * Exposes an access token and two setups: build and return a host, or configure a caller's
 * builder.
 */
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;

namespace DalleVik.RemoteOperations
{
    public interface IRemoteOperationsProvider
    {
        string UserAuthorizedAccessToken { get; }

        Task<IHost> Initialize();
        Task Initialize(IHostBuilder hostBuilder);

    }
}
