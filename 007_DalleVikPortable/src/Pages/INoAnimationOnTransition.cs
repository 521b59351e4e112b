namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// Marks a page that is pushed and popped without the transition animation.
    /// </summary>
    public interface INoAnimationOnTransition
    {
    }
}
