/*
 * Finds a type's non-public instance method with the given name that takes no parameters.
 */
using System;
using System.Reflection;

namespace DalleVik.Portable
{
    public static class TypeExtensions
    {
        public static MethodInfo GetNonPublicMethod(this Type type, string name) => type.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
    }
}
