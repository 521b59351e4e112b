using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Two models are equal when they have the same Guid.
    /// </summary>
    public class ModelBaseEqualityComparer : IEqualityComparer<ModelBase>
    {
        public static ModelBaseEqualityComparer Default { get; } = new ModelBaseEqualityComparer();

        public bool Equals(ModelBase x, ModelBase y) => ReferenceEquals(x, y) || (x != null && y != null && x.Guid == y.Guid);

        public int GetHashCode(ModelBase obj) => obj?.Guid.GetHashCode() ?? 0;
    }
}
