/*
 * Lists the layer properties an animation can change: scale, icon rotation, and icon or circle
 * opacity.
 */
namespace DalleVik.Portable.Map.Animations
{
    public enum LayerAnimationType
    {
        Scale,
        IconRotation,
        IconOpacity,
        CircleOpacity,
    }
}
