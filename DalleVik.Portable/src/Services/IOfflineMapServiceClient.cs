/*
 * Fetches a map style file as raw bytes by style id, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IOfflineMapServiceClient
    {
        public Task<byte[]> GetStyleFileAsync(string styleId, CancellationTokenSource tokenSource = null);
    }
}
