/*
 * A four-level cascading lookup. Categories come first, then makes for a category, years for a
 * category and make, and trims for all three. Each later call takes the ids of the earlier levels,
 * and every method accepts an optional CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.NADA;
using DalleVik.Portable.Services.NADA;

namespace DalleVik.Portable.Services.NADA
{
    public interface INADAService
    {
        Task<List<Category>> GetCategories(CancellationToken cancellationToken = default);
        Task<List<Make>> GetMakes(string categoryID, CancellationToken cancellationToken = default);
        Task<List<string>> GetYears(string categoryID, string makeID, CancellationToken cancellationToken = default);
        Task<List<ModelTrim>> GetTrims(string categoryID, string makeID, string year, CancellationToken cancellationToken = default);
    }
}
