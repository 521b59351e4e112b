/*
 * Caches lists per element type T. Store, retrieve, creation time and HasPassed are all generic in
 * T.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public interface IMaintenanceVehicleCategoriesCache
    {
        Task<List<T>> Retrieve<T>();

        Task Store<T>(List<T> data);

        Task<DateTimeOffset?> GetCreatedTimeAsync<T>();

        Task<bool> HasPassed<T>();
    }
}
