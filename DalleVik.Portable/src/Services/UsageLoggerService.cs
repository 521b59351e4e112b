using Splat;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Writes the trail of what the rider did (navigation, drawers, switches) to the log.
    /// </summary>
    public static class UsageLoggerService
    {
        public static void Log(string usage) => LogHost.Default.Info("[Usage] " + usage);
    }
}
