/*
 * Carries a public string-to-string dictionary field, unset by default (null).
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class BranchDebugTestingMessage
    {
        public Dictionary<string, string> Dictionary;
    }
}
