using System.Collections.Generic;

namespace DalleVik.Portable.Synchronizer2
{
    /// <summary>
    /// A key that is equal to another when their items are equal.
    /// </summary>
    public class NewEqualityComparableTuple<T>
    {
        public NewEqualityComparableTuple(T item1)
        {
            Item1 = item1;
        }

        public T Item1 { get; }

        public override bool Equals(object obj) => obj is NewEqualityComparableTuple<T> other && EqualityComparer<T>.Default.Equals(Item1, other.Item1);

        public override int GetHashCode() => EqualityComparer<T>.Default.GetHashCode(Item1);
    }
}
