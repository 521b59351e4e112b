using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services.GroupRide
{
    /// <summary>
    /// Client contract that fetches all group summaries with an optional token source and also
    /// serves as a synchronizable GroupSummary source.
    /// </summary>
    public interface IGroupSummaryServiceClient : ISynchronizableSource<GroupSummary>
    {
        Task<IEnumerable<GroupSummary>> GetAsync(CancellationTokenSource token = null);
    }
}
