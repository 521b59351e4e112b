/*
 * Async lock contract: WaitAsync and Release receive the caller's file, member and line through
 * caller-info attributes, plus an optional item key.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DalleVik.Portable.Extensions
{
    public interface ISafeMutex
    {
        Task<bool> WaitAsync([CallerFilePath] string callerFile = "", [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = -1, string itemKey = default);

        void Release([CallerFilePath] string callerFile = "", [CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = -1, string itemKey = default);
    }
}
