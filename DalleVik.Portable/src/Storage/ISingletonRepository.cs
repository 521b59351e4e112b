/*
 * Contract for storing one model instance, read and deleted without any key, with Upsert changing
 * it through a callback.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public interface ISingletonRepository<T> where T : ModelBase
    {
        Task<bool> Any();

        Task<T> Get(bool includeDeletedChildren = false);

        Task Upsert(Action<T> upsertAction);

        Task Create(T entity);

        Task Delete();
    }
}
