namespace DalleVik.Portable.Storage
{
    using System;
    using System.Threading.Tasks;

    //
    // <summary>
    // Defines the <see cref="WarrantyCache" />.
    // </summary>
    public class WarrantyCache : IWarrantyCache
    {
        private readonly ILocalDataCache localCache;

        //
        // <summary>
        // Initializes a new instance of the <see cref="WarrantyCache"/> class.
        // </summary>
        // <param name="localCache">The localCache<see cref="ILocalDataCache"/>.</param>
        public WarrantyCache(ILocalDataCache localCache)
        {
            this.localCache = localCache;
            // Set on the instance passed in, so anything else holding the same ILocalDataCache
            // gets the seven-day expiration too.
            this.localCache.Expiration = TimeSpan.FromDays(7);
        }

        //
        // <summary>
        // Retrieve warranty.
        // </summary>
        // <param name="vin">VIN number.</param>
        // <returns>WarrantyInfo defined as Warranty.</returns>
        public async Task<Warranty> Retrieve(string vin)
        {
            return await this.localCache.Retrieve<Warranty>(vin);
        }

        //
        // <summary>
        // Store the warranty in the cache.
        // </summary>
        // <param name="warranty">Warranty object defined as Warranty.</param>
        public async Task Store(Warranty warranty)
        {
            // Stored under Vin, the key Retrieve and Delete take, so a warranty is found only by
            // the VIN it was stored with.
            await this.localCache.Store(warranty.Vin, warranty);
        }

        //
        // <summary>
        // Deletes the warranty from the cache.
        // </summary>
        // <param name="vin">VIN number.</param>
        public async Task Delete(string vin)
        {
            await this.localCache.Delete(vin);
        }

        /// <inheritdoc />
        public async Task DeleteAll() => await this.localCache.DeleteAll<Warranty>(warranty => warranty.Vin);
    }
}
