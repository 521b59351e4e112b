/*
 * Where a button's text sits relative to its icon: left, right or below.
 */
namespace DalleVik.Portable
{
    public enum ButtonWithTextAndIconTextAlignment
    {
        Left,
        Right,
        Bottom
    }
}
