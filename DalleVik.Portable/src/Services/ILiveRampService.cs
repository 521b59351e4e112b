/*
 * Contract with one parameterless async call, SendLiveRampTagging.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface ILiveRampService
    {
        Task SendLiveRampTagging();
    }
}
