/*
 * Contract that receives GPS updates as LocationUpdateMessage objects to report.
 */
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.Services
{
    public interface ILocationReporter
    {
        void ReportGpsUpdate(LocationUpdateMessage updateMessage);
    }
}
