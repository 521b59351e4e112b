using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.Services.GroupRide
{
    /// <summary>
    /// A single async query that returns the joined groups as GroupSummary values.
    /// </summary>
    public interface IGroupSummaryService
    {
        Task<IEnumerable<GroupSummary>> GetJoinedGroups();
    }
}
