using System;
using Splat;

namespace DalleVik.Portable
{
    /// <summary>
    /// Writes each registration and resolution that goes through AppIoC to the debug log.
    /// </summary>
    public class IoCUsageLogger : IEnableLogger
    {
        public static IoCUsageLogger Instance { get; } = new IoCUsageLogger();

        public void LogRegistration(Type type) => this.Log().Debug("IoC register {0}", type.FullName);

        public void LogSingletonRegistration(Type type) => this.Log().Debug("IoC register singleton {0}", type.FullName);

        public void LogResolution(Type type) => this.Log().Debug("IoC resolve {0}", type.FullName);
    }
}
