/*
 * Segments of the garage page: info or maintenance.
 */
namespace DalleVik.Portable.PageModels
{
    public enum GaragePageSegment
    {
        Info,
        Maintenance
    }
}
