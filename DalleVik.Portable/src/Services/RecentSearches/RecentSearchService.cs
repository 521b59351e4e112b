using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services.RecentSearches
{
    /// <summary>
    /// Service Methods for Recent Searches
    /// </summary>
    public class RecentSearchService : IRecentSearchService, IEnableLogger
    {
        /// <summary>
        /// Upper bound on stored searches. Each add that pushes the count past it removes one
        /// oldest item. For example, 500 stored plus one added is 501, and the delete brings it
        /// back to 500.
        /// </summary>
        private const int MaxRecentSearchCount = 500;
        private readonly IRecentSearchRepository recentSearchRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentSearchService" /> class.
        /// </summary>
        /// <param name="recentSearchRepository">Recent Search Repository.</param>
        public RecentSearchService(IRecentSearchRepository recentSearchRepository) =>
            this.recentSearchRepository = recentSearchRepository;

        /// <summary>
        /// Finds Recent Searches.
        /// </summary>
        /// <returns>Returns the list of Recent Searches.</returns>
        /// <param name="query">The search query string.</param>
        public async Task<List<RecentSearch>> FindRecentSearches(string query, int recordcount = 3) =>
            await this.recentSearchRepository.FindByQuery(query, recordcount);

        /// <summary>
        /// Adds the recent search.
        /// </summary>
        /// <returns>The recent search.</returns>
        /// <param name="model">The RecentSearch to add</param>
        public async Task<T> AddRecentSearch<T>(T model) where T : RecentSearch
        {
            // A null model throws here, while DeleteRecentSearch ignores null quietly.
            if (model is null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Errors from Create, GetCount or the trim are logged, not thrown. The model is
            // returned even if it was not stored.
            try
            {
                await this.recentSearchRepository.Create(model);
                // The count is read after Create, so the new item is included. Only one item is
                // deleted per add, so the cap holds only if it already held before the add.
                if (await this.recentSearchRepository.GetCount() > MaxRecentSearchCount)
                {
                    await this.recentSearchRepository.DeleteOldestItem();
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to delete recent search.");
            }

            return model;
        }

        /// <summary>
        /// Deletes the recent search.
        /// </summary>
        /// <returns>The recent search.</returns>
        /// <param name="model">The recent search to delete.</param>
        public async Task DeleteRecentSearch<T>(T model) where T : RecentSearch
        {
            if (model is null)
            {
                return;
            }

            try
            {
                await this.recentSearchRepository.Delete(model.GuidKey);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to delete recent search.");
            }
        }
    }
}
