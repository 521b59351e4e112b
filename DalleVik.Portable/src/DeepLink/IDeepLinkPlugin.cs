using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.DeepLink
{
    /// <summary>
    /// Looks at a deep link's data and acts on it when the link is meant for it.
    /// </summary>
    public interface IDeepLinkPlugin
    {
        Task<ProcessResult> ProcessData(Dictionary<string, string> data);
    }
}
