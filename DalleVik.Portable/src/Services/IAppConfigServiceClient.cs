/*
 * Fetches the app configuration as a dictionary of string keys and values; the cancellation token
 * source is optional and defaults to null.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IAppConfigServiceClient
    {
        Task<Dictionary<string, string>> Get(CancellationTokenSource tokenSource = null);
    }
}
