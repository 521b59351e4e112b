using System;

namespace DalleVik.Portable.DeepLink
{
    /// <summary>
    /// How a deep link plugin fared: whether it finished, whether it used the link, and which plugin it was.
    /// </summary>
    public class ProcessResult
    {
        public bool Completed { get; set; }
        public bool LinkWasUtilized { get; set; }
        public Exception Exception { get; set; }
        public Type SourceType { get; set; }
    }
}
