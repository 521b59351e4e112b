using System.Collections.Generic;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.Share
{
    /// <summary>
    /// Two share items are the same when they name the same entity: its type and id.
    /// </summary>
    public class ShareItemEqualityComparer : IEqualityComparer<ShareItem>
    {
        public bool Equals(ShareItem x, ShareItem y) => ReferenceEquals(x, y) || (x != null && y != null && x.Type == y.Type && x.Id == y.Id);

        public int GetHashCode(ShareItem obj) => obj == null ? 0 : obj.Id.GetHashCode() ^ obj.Type.GetHashCode();
    }
}
