using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.NADA;

namespace DalleVik.Portable.Services.NADA
{
    /// <summary>
    /// Client-side counterpart with the same four signatures as INADAService. Years come back as
    /// strings, and a year is passed to GetTrims as one of those strings.
    /// </summary>
    public interface INADAServiceClient
    {
        Task<List<Category>> GetCategories(CancellationToken cancellationToken = default);
        Task<List<Make>> GetMakes(string categoryID, CancellationToken cancellationToken = default);
        Task<List<string>> GetYears(string categoryID, string makeID, CancellationToken cancellationToken = default);
        Task<List<ModelTrim>> GetTrims(string categoryID, string makeID, string year, CancellationToken cancellationToken = default);
    }
}
