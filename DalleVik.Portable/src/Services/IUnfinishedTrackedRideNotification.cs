/*
 * Asks whether an unfinished RideRecording should resume, and reports a UserReadyException.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IUnfinishedTrackedRideNotification
    {
        Task<bool> ShouldResumeRide(RideRecording unfinished);
        Task AlertError(UserReadyException error);
    }
}
