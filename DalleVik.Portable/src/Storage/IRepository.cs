/*
 * Generic repository contract for ModelBase entities, extended by most repositories here.
 * includeSoftDeleted defaults to false, while softDelete and setLastModifiedDate default to true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public interface IRepository<T> : IWipeable where T : ModelBase
    {
        Task Create(T entity);
        Task<T> Get(string key, bool includeSoftDeleted = false);
        Task<IEnumerable<T>> GetAll(bool includeSoftDeleted = false);
        /// <summary>
        /// Inserts or replaces; setLastModifiedDate can be false to keep a server timestamp.
        /// </summary>
        Task Upsert(T entity, bool setLastModifiedDate = true, bool includeSoftDeleted = false, bool enableSchemaCheck = true);
        /// <summary>
        /// Takes an action applied to an entity plus an optional key, and adds an updateCache flag
        /// that the entity overload lacks; the entity overload has enableSchemaCheck instead.
        /// </summary>
        Task Upsert(System.Action<T> action, string key = null, bool setLastModifiedDate = true, bool includeSoftDeleted = false, bool updateCache = true);
        Task Update(T entity, bool setLastModifiedDate = true, bool includeSoftDeleted = false);
        /// <summary>
        /// Unlike the action form of Upsert, the action form of Update requires a key.
        /// </summary>
        Task Update(System.Action<T> action, string key, bool setLastModifiedDate = true, bool includeSoftDeleted = false);
        Task Delete(string key, bool softDelete = true, bool setLastModifiedDate = true);
        /// <summary>
        /// softDelete defaults to true here as in Delete, so a bare call soft-deletes.
        /// </summary>
        Task DeleteAll(bool softDelete = true, bool includeSoftDeleted = false);
    }
}
