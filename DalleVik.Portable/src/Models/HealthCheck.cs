using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    /// <summary>The health check server's answer for a rider; without constants it counts as failed.</summary>
    public class HealthCheck
    {
        public Dictionary<string, object> constants { get; set; }
    }
}
