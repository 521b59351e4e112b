/*
 * Closes TiledModels over PublicWaypoint, giving a tile's waypoints their own named type.
 */
namespace DalleVik.Portable.Models
{
    public class TiledPublicWaypoints : TiledModels<PublicWaypoint>
    {
    }
}
