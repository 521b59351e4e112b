/*
 * Serves EULA data from settable properties with no network. GetCurrentVersion returns only
 * Version, while GetEula echoes the requested version with Sku and Text and ignores the Version
 * property.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.DTOs;

namespace DalleVik.Portable.Services
{
    public class FakeEulaServiceClient : IEulaServiceClient
    {
        public AppSku Sku { get; set; }
        public string Text { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;

        public async Task<EulaDto> GetEula(string version, CancellationTokenSource tokenSource = null)
        {
            // Task.Delay(0) completes at once; it only gives the method something to await.
            await Task.Delay(0);

            return new EulaDto
            {
                Type = Sku,
                Text = Text,
                Version = version
            };
        }

        public async Task<EulaDto> GetCurrentVersion(CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);

            return new EulaDto
            {
                Version = Version
            };
        }
    }
}
