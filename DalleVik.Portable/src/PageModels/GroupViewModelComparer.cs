using System.Collections.Generic;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Two group rows are the same group when their groups' ids match.
    /// </summary>
    public class GroupViewModelComparer : IEqualityComparer<GroupViewModel>
    {
        public bool Equals(GroupViewModel x, GroupViewModel y) => x?.Group?.Id == y?.Group?.Id;

        public int GetHashCode(GroupViewModel obj) => obj?.Group?.Id.GetHashCode() ?? 0;
    }
}
