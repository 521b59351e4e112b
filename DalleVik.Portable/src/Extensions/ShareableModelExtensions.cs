using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Extensions
{
    public static class ShareableModelExtensions
    {
        /// <summary>
        /// The union of the models' bounds; a model without bounds counts as its location.
        /// </summary>
        public static Bounds ToBounds(this IEnumerable<IShareableModel> models)
        {
            return new Bounds(models.Select(m => m is IModelWithBounds withBounds ? withBounds.GetBounds()
                : m is ModelWithLocation located ? new Bounds(located.GeoCoordinate, located.GeoCoordinate) : null)
                .Where(b => b != null));
        }
    }
}
