/*
 * A host lifetime that does nothing: both methods return completed tasks at once, so the host
 * neither waits before starting nor acts on stop.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace DalleVik.RemoteOperations.Hosting
{
    public class RemoteOperationsLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
