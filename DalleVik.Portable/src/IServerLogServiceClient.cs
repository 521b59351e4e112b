/*
 * Posts logs to the server either as a level, source and entry dictionary with no task returned,
 * or as a LogEntries batch as a task.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable
{
    public interface IServerLogServiceClient
    {
        void Post(LogLevel level, string source, Dictionary<string, object> entries, CancellationTokenSource tokenSource = null);
        Task Post(ServerLogServiceClient.LogEntries entries, CancellationTokenSource tokenSource = null);
    }
}
