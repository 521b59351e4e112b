/*
 * A wipeable repository of models keyed by map tile, with get and upsert-by-action per tile.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable
{
    public interface ITiledModelRepository<T> : IRepository<T>, IWipeable where T : ModelBase
    {
        Task Upsert(Action<T> action, Tile key);
        Task<T> Get(Tile key);
    }
}
