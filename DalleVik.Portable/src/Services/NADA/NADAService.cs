using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.NADA;
using Splat;

namespace DalleVik.Portable.Services.NADA
{
    /// <summary>
    /// The NADA Service
    /// </summary>
    public class NADAService : INADAService, IEnableLogger
    {
        private readonly INADAServiceClient nadaServiceClient;

        /// <summary>
        /// Internal data members
        /// </summary>
        private List<Category> Categories { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NADAService"/> class.
        /// </summary>
        /// <param name="nadaServiceClient">NADA Service Client.</param>
        public NADAService(INADAServiceClient nadaServiceClient) => this.nadaServiceClient = nadaServiceClient;

        /// <summary>
        /// Gets a list of categories from NADA.<see cref="Category"/>
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>The categories.</returns>
        public async Task<List<Category>> GetCategories(CancellationToken cancellationToken = default)
        {
            // Categories are fetched once and then reused for the life of this service. A null or
            // empty result is fetched again on the next call. Makes, years and trims are never
            // cached.
            if (this.Categories == null || !this.Categories.Any())
            {
                // Every caller receives the same list instance, so changes a caller makes to it
                // show up in later results.
                this.Categories = await this.nadaServiceClient.GetCategories(cancellationToken);
            }
            return this.Categories;
        }

        /// <summary>
        /// Gets makes by category from NADA.<see cref="Make"/>
        /// </summary>
        /// <returns>The makes.</returns>
        public async Task<List<Make>> GetMakes(string categoryID, CancellationToken cancellationToken = default) =>
            await this.nadaServiceClient.GetMakes(categoryID, cancellationToken);

        /// <summary>
        /// Gets model trims by categoryID, make and year from NADA.<see cref="ModelTrim"/>
        /// </summary>
        /// <returns>The model trims.</returns>
        /// <param name="categoryID">Category ID.</param>
        /// <param name="makeID">Make ID.</param>
        /// <param name="year">Year.</param>
        public async Task<List<ModelTrim>> GetTrims(string categoryID, string makeID, string year, CancellationToken cancellationToken = default)
        {
            List<ModelTrim> trims = await this.nadaServiceClient.GetTrims(categoryID, makeID, year, cancellationToken);

            // Trims with a blank ModelName are dropped. A null list from the client stays null.
            return trims?.Where(t => !string.IsNullOrWhiteSpace(t.ModelName)).ToList();
        }

        /// <summary>
        /// Gets the years by categoryID and makeID from NADA.
        /// </summary>
        /// <returns>The years.</returns>
        /// <param name="categoryID">Category ID.</param>
        /// <param name="makeID">Make ID.</param>
        public async Task<List<string>> GetYears(string categoryID, string makeID, CancellationToken cancellationToken = default) =>
            await this.nadaServiceClient.GetYears(categoryID, makeID, cancellationToken);
    }
}
