namespace DalleVik.Portable.Controls.Common
{
    /// <summary>
    /// Values are implicit, 0 to 3 in declaration order; add new positions at the end to keep
    /// existing values stable.
    /// </summary>
    public enum BadgePositionEnum
    {
        TopRight,
        TopLeft,
        BottomLeft,
        BottomRight
    }
}
