using System;
using Splat;

namespace DalleVik.Droid
{
    /// <summary>
    /// Logs an exception outside the app: through the app's logger, which sends errors on to the server log.
    /// </summary>
    public static class ExternalLogger
    {
        public static void LogExternal(Exception exception) => LogHost.Default.Error(exception, exception.Message);
    }
}
