/*
 * Holds agreement text and version, tagged with the AppSku it targets.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class Eula
    {
        public String Text { get; set; }
        public String Version { get; set; }
        public AppSku Type { get; set; }
    }
}
