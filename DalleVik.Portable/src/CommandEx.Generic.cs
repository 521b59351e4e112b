/*
 * Wraps typed delegates in object-based ones for the CommandEx base class, so a command parameter
 * reaches execute or canExecute only after a type check. Each constructor builds the same guard
 * lambda around execute, and the canExecute overloads also report false for parameters that fail
 * the check.
 */
using System;
using System.Reflection;

namespace DalleVik.Portable
{
    public class CommandEx<T> : CommandEx
    {
        public CommandEx(Action<T> execute, string commandName = null, string sourceFile = null, int lineNumber = 0)
            : base(new Action<object>(o =>
            {
                // A parameter of the wrong type is skipped rather than cast, so no
                // InvalidCastException reaches the caller.
                if (IsValidParameter(o))
                {
                    execute((T)o);
                }
            }), commandName)
        {
        }

        public CommandEx(Action<T> execute, Func<T, bool> canExecute, string commandName = null, string sourceFile = null, int lineNumber = 0)
            : base(new Action<object>(o =>
            {
                if (IsValidParameter(o))
                {
                    execute((T)o);
                }
            }), new Func<object, bool>(o => IsValidParameter(o) && canExecute((T)o)), commandName)
        {
        }

        public CommandEx(Action<object> execute, string commandName = null, string sourceFile = null, int lineNumber = 0)
            : base(new Action<object>(o =>
            {
                if (IsValidParameter(o))
                {
                    execute((T)o);
                }
            }), commandName)
        {
        }

        public CommandEx(Action<object> execute, Func<object, bool> canExecute, string commandName = null, string sourceFile = null, int lineNumber = 0)
            : base(new Action<object>(o =>
            {
                if (IsValidParameter(o))
                {
                    execute((T)o);
                }
            }), new Func<object, bool>(o => IsValidParameter(o) && canExecute((T)o)), commandName)
        {
        }

        /// <summary>
        /// Non-null values must be a T. Null passes only when T can hold it: CommandEx&lt;int&gt;
        /// rejects null, while CommandEx&lt;int?&gt; and CommandEx&lt;string&gt; accept it.
        /// </summary>
        private static bool IsValidParameter(object o)
        {
            return o != null ? o is T : GetIsNullable();
        }

        private static bool GetIsNullable()
        {
            var t = typeof(T);
            // Nullable<U> is a value type, so it has to be accepted here before the IsValueType
            // test would reject it.
            if (Nullable.GetUnderlyingType(t) != null)
            {
                return true;
            }

            return !t.GetTypeInfo().IsValueType;
        }
    }
}
