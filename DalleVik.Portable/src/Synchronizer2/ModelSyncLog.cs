using System;

namespace DalleVik.Portable.Synchronizer2
{
    /// <summary>
    /// A sync log entry about one model and the action taken on it.
    /// </summary>
    public class ModelSyncLog : SyncLog
    {
        public Guid ModelId { get; set; }
        public Type ModelType { get; set; }
        public SyncAction Action { get; set; }
        public bool Successful { get; set; }
    }
}
