using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Holds the current configuration, raises an event when it changes, and resets synchronization
    /// dates.
    /// </summary>
    public interface IConfigurationService
    {
        event EventHandler<Configuration> OnCurrentConfigurationChanged;

        /// <summary>
        /// Gets the persisted property value.
        /// </summary>
        /// <typeparam name="T">Type of value to return.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns></returns>
        Task<IPersisted<T>> GetPersistedProperty<T>(string propertyName);

        Configuration CurrentConfiguration { get; }

        /// <summary>
        /// Changes are applied through an action on the current configuration and on the stored
        /// one, which the returned task writes.
        /// </summary>
        Task ApplyChanges(Action<Configuration> changes);

        Task ResetAllConfiguration();

        Task ResetLastSynchronizedIndividualDates();

        /// <summary>
        /// Resets only the dates for the given sync keys; the overload without arguments resets
        /// them all.
        /// </summary>
        Task ResetLastSynchronizedIndividualDates(IEnumerable<string> syncKeys);
    }
}
