using System.Collections.Generic;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Two ride recordings are the same ride when their Guids match.
    /// </summary>
    public class RideRecordingEqualityComparer : IEqualityComparer<RideRecording>
    {
        public bool Equals(RideRecording x, RideRecording y) => ReferenceEquals(x, y) || (x != null && y != null && x.Guid == y.Guid);

        public int GetHashCode(RideRecording obj) => obj?.Guid.GetHashCode() ?? 0;
    }
}
