namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// Where an IconCell shows its caption: nowhere, under the icon or to its right.
    /// </summary>
    public enum IconCellTextAlignment
    {
        None,
        Bottom,
        Right
    }
}
