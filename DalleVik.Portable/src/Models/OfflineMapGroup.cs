/*
 * A list of offline maps that also carries a group name and a sort key. ToString returns the name,
 * so the group displays as its name.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class OfflineMapGroup : List<OfflineMap>
    {
        public OfflineMapGroup(string groupName, int sortKey)
        {
            GroupName = groupName;
            SortKey = sortKey;
        }
        public string GroupName { get; set; }
        public int SortKey { get; set; }
        public override string ToString()
        {
            return GroupName;
        }
    }
}
