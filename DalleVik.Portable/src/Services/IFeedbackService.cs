/*
 * Contract to trigger a feedback popup, with an optional force flag.
 */
using DalleVik.Portable.Models;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IFeedbackService
    {
        Task TriggerPopup(bool force = false);
    }
}
