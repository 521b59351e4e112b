using System;

namespace DalleVik.Portable.Models
{
    /// <summary>A diagnostic trouble code read from the vehicle.</summary>
    public class TroubleCode
    {
        public string Message { get; set; }

        public bool Active { get; set; }

        public DateTime? OccurrenceDateFirst { get; set; }

        public DateTime? OccurrenceDateLast { get; set; }
    }
}
