/*
 * Closes TiledModels over RidingConditionReport, giving a tile's reports their own named type.
 */
namespace DalleVik.Portable.Models
{
    public class TiledRidingConditions : TiledModels<RidingConditionReport>
    {
    }
}
