/*
 * Because of the Conditional("DEBUG") attribute, calls to Debug are compiled away unless DEBUG is
 * defined.
 */
using System.Diagnostics;

namespace DalleVik.Portable.Extensions
{
    public static class CommonLoggerExtension
    {
        [Conditional("DEBUG")]
        public static void Debug(this ICommonLogger logger, string message)
        {
        }
    }
}
