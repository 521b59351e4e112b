/*
 * Builds an IEqualityComparer from two delegates, for use with Distinct, HashSet or Dictionary.
 * The delegates must agree: values that equals reports as equal need the same hash code, or hashed
 * lookups will miss them.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    /// <summary>Compares with the given delegates.</summary>
    public class DelegateEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> equals;
        private readonly Func<T, int> hashCode;

        public DelegateEqualityComparer(Func<T, T, bool> equals, Func<T, int> hashCode)
        {
            this.equals = equals;
            this.hashCode = hashCode;
        }

        public bool Equals(T x, T y)
        {
            return equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return hashCode(obj);
        }
    }
}
