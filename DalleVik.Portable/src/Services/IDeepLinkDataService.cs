/*
 * Contract that takes deep link plugins through Initialize and parses a string dictionary of
 * custom link data into a ProcessResult.
 */
using DalleVik.Portable.DeepLink;
using DalleVik.Portable.Extensions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IDeepLinkDataService
    {
        void Initialize(IDeepLinkPlugin[] plugins);
        Task<ProcessResult> ParseBranchCustomData(Dictionary<string, string> dictionary);
    }
}
