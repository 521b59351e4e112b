using DalleVik.Portable.Models;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Decides whether a GPS fix should be kept, given the previous fix and the distance between
    /// them.
    /// </summary>
    public interface IGpsFilterProcessor
    {
        /// <summary>
        /// Returns true if iGo has determined that improved GPS is available and enabled
        /// </summary>
        bool IsImprovedGpsFilteringOn { get; }

        /// <summary>
        /// deltaMeters is the distance in metres from lastUpdate to update.
        /// </summary>
        bool ProcessGpsUpdate(PositionDetail update, PositionDetail lastUpdate, double deltaMeters);

        Task Reset();
    }
}
