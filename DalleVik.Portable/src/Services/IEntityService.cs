using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;


namespace DalleVik.Portable.Services
{
    /// <summary>
    /// This is the Entity service. All methods in this class need 
    /// to be implemented in the class Service
    /// </summary>
    public interface IEntityService
    {
        /// <summary>
        /// Returns the map bounds of the entity with the given id.
        /// </summary>
        Task<Bounds> GetBounds(Guid id);
        Task<ModelBase> GetEntity(Guid id);
        /// <summary>
        /// Tells which kind of entity this service handles.
        /// </summary>
        EntityType EntityType { get; }
    }
}
