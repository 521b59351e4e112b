/*
 * Client contract that sends tagging data to a given URL string.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface ILiveRampServiceClient
    {
        Task SendLiveRampTaggingData(string url);
    }
}
