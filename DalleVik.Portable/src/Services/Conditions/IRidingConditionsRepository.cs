using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.Conditions
{
    /// <summary>
    /// The riding condition reports kept per map tile.
    /// </summary>
    public interface IRidingConditionsRepository : ITiledModelRepository<TiledRidingConditions>
    {
    }
}
