using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.TiledModels
{
    /// <summary>
    /// Generic query for location models inside a Bounds box, with a read-write
    /// TimeBetweenQueriesInMinutes setting.
    /// </summary>
    public interface ITiledModelService<T> where T : ModelWithLocation
    {
        double TimeBetweenQueriesInMinutes { get; set; }
        Task<IEnumerable<T>> GetModels(Bounds boundingBox);
    }
}
