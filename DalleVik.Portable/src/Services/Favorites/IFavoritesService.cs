/*
 * Declares the operations for reading favorites and for adding, replacing or removing favorite
 * entries, each returning a task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Services.Favorites
{
    /// <summary>
    /// Service that tracks favorites.
    /// </summary>
    public interface IFavoritesService
    {
        Task<IEnumerable<FavoriteableItem<Event>>> GetFavoriteableEvents(bool forceRefresh = false);
        Task<CollectionContents> GetAllFavorites(bool forceRefresh = false);
        Task RemoveFavorite(Guid guid);
        /// <summary>
        /// In FavoritesService, Upsert replaces an existing entry so its share id can change, while
        /// Add leaves an existing entry untouched.
        /// </summary>
        Task UpsertFavorite<T>(T model, Guid? shareId = null) where T : ModelBase;
        Task AddFavorite<T>(T model, Guid? shareId = null) where T : ModelBase;
        Task<T> GetFavoritedItem<T>(Guid guid) where T : ModelBase;
    }
}
