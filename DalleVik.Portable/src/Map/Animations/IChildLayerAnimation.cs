/*
 * Gives a child animation the BeginAt and FinishAt bounds of its window.
 */
namespace DalleVik.Portable.Map.Animations
{
    public interface IChildLayerAnimation
    {
        double BeginAt { get; set; }

        double FinishAt { get; set; }
    }
}
