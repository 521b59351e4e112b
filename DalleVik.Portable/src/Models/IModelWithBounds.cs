/*
 * Models that can report the bounds they cover.
 */
namespace DalleVik.Portable.Models
{
    public interface IModelWithBounds
    {
        Bounds GetBounds();
    }
}
