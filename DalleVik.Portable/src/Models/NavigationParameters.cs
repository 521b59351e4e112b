/*
 * Implements INavigationParameters on top of Prism's ParametersBase. Each IParameters member is
 * implemented explicitly and forwards to the matching base member, so code holding the interface
 * gets the base class's storage and lookup behavior.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    using Prism.Common;
    using Prism.Events;

    /// <summary>
    /// Navigation parameters.
    /// </summary>
    public class NavigationParameters : ParametersBase, INavigationParameters
    {

        #region "NavigationParameters()"

        ///<summary>
        /// Navigation parameters constructor.
        ///</summary>
        public NavigationParameters() : base()
        {
        }

        #endregion"

        #region "Explicit IParameters implementations"

        /// <summary>
        /// Explicit implementations can be reached only through an IParameters reference. Code
        /// holding the class type calls the base members directly.
        /// </summary>
        int IParameters.Count => base.Count;

        IEnumerable<string> IParameters.Keys
        {
            get
            {
                return base.Keys;
            }
        }

        /// <summary>
        /// The interface indexer has only a getter, so callers using the interface add entries with
        /// Add.
        /// </summary>
        object IParameters.this[string key]
        {
            get
            {
                return base[key];
            }
        }

        void IParameters.Add(string key, object value)
        {
            base.Add(key, value);
        }

        bool IParameters.ContainsKey(string key)
        {
            return base.ContainsKey(key);
        }

        /// <summary>
        /// The three typed lookups pass the type argument through unchanged, so any conversion or
        /// missing-key behavior is whatever ParametersBase provides.
        /// </summary>
        T IParameters.GetValue<T>(string key)
        {
            return base.GetValue<T>(key);
        }

        IEnumerable<T> IParameters.GetValues<T>(string key)
        {
            return base.GetValues<T>(key);
        }

        bool IParameters.TryGetValue<T>(string key, out T value)
        {
            return base.TryGetValue<T>(key, out value);
        }
        #endregion

    }
}
