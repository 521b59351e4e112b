/*
 * A process-wide slot for the running IHost, readable and replaceable from anywhere.
 */
using Microsoft.Extensions.Hosting;

namespace DalleVik.RemoteOperations.Hosting
{
    public static class RemoteOperationsHost
    {
        public static IHost CurrentHost { get; set; }
    }
}
