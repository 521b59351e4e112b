/*
 * Models that carry a settable sequence of snapshots.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public interface IModelWithSnapshot
    {
        IEnumerable<Snapshot> Snapshots { get; set; }
    }
}
