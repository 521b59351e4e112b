/*
 * Two empty Annotation subclasses whose only role is giving ride and waypoint annotations distinct
 * types.
 */
namespace DalleVik.Portable.Models
{
    public class RideAnnotation : Annotation
    {
        public RideAnnotation()
        {

        }
    }

    public class WaypointAnnotation : Annotation
    {
        public WaypointAnnotation()
        {

        }
    }
}
