/*
 * Lists the easing curves that shape a layer animation's progress over time.
 */
namespace DalleVik.Portable.Map.Animations
{
    public enum LayerAnimationEasing
    {
        Linear,
        SinOut,
        SinIn,
        SinInOut,
        CubicIn,
        CubicOut,
        CubicInOut,
        BounceOut,
        BounceIn,
        SpringIn,
        SpringOut,
    }
}
