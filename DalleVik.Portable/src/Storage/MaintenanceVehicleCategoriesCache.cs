using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Akavache;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Handles retrieval and saving or vehicleCategory and maintenance Category list
    /// </summary>
    public class MaintenanceVehicleCategoriesCache : IMaintenanceVehicleCategoriesCache
    {
        private readonly ILocalDataCache localCache;

        public MaintenanceVehicleCategoriesCache(ILocalDataCache localCache)
        {
            this.localCache = localCache;
        }

        /// <summary>
        /// The key is the element type's name, so there is one cached list per element type.
        /// Storing a second List&lt;T&gt; replaces the first.
        /// </summary>
        public async Task<DateTimeOffset?> GetCreatedTimeAsync<T>()
        {
            return await localCache.GetObjectCreated<T>(typeof(T).ToString());
        }

        public async Task<List<T>> Retrieve<T>()
        {
            return await localCache.Retrieve<List<T>>(typeof(T).ToString());
        }

        public async Task Store<T>(List<T> data)
        {
            await localCache.Store(typeof(T).ToString(), data);
        }

        /// <summary>
        /// Key existing does not indicate the time passed, serialized object may remain valid
        /// for a very long time. However we know that going to a new day, at least to
        /// the 00:00 AM we need to re-retrieve some data especially for reminders. Creating
        /// a safe mode for this
        /// </summary>
        public async Task<bool> HasPassed<T>()
        {
            // If nothing was ever stored there is no creation time, and the data counts as passed.
            var createdDate = await localCache.GetObjectCreated<List<T>>(typeof(T).ToString());
            if (createdDate == null) return true;            
            var currentDateOnly = DateTime.Today;
            // Example: data created at any hour of day D is valid until midnight starting D+1.
            // Today on D+1 has reached that midnight, so this returns true from D+1 on.
            var validDate = (createdDate?.Date.AddDays(1));
            return currentDateOnly >= validDate;
        }
    }
}
