/*
 * Declares favorites handling: reading all favorites as CollectionContents, listing events wrapped
 * as FavoriteableItem, and adding, upserting, removing or reading favorited ModelBase items. Both
 * read methods default forceRefresh to false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Services.Favorites
{
	public interface IFavoritesService
	{
		Task<CollectionContents> GetAllFavorites(bool forceRefresh = false);

		Task<IEnumerable<FavoriteableItem<Event>>> GetFavoriteableEvents(bool forceRefresh = false);

		Task AddFavorite<T>(T model, Guid? shareId = null) where T : ModelBase;
		Task RemoveFavorite(Guid id);
		Task UpsertFavorite<T>(T model, Guid? shareId = null) where T : ModelBase;
        Task<T> GetFavoritedItem<T>(System.Guid guid) where T : ModelBase;
    }
}
