/*
 * Tells the owners service which app referred the owner by putting the app's SKU to
 * v1/owners/referrer. Unlike the model clients, it never calls EnsureSuccessStatusCode; it reports
 * the status as a bool and disposes the response on return.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Records the app's SKU as the owner's referrer.
    /// </summary>
    public class OwnersServiceClient : ServiceClientBase, IOwnersServiceClient
    {
        public OwnersServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService)
            : base(userRepository, configRepository, loginService)
        {
        }

        public async Task<bool> SetReferrer(CancellationTokenSource tokenSource = null)
        {
            // The body is an anonymous object with a single Referrer property holding the SKU as a
            // string.
            using var response = await MakeV2Request("v1/owners/referrer", HttpMethod.Put, tokenSource, new { Referrer = AppConfig.AppSku.ToString() });
            return response.IsSuccessStatusCode;
        }
    }
}
