namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// The weight a label's text is painted with.
    /// </summary>
    public enum PaintTypeEnum
    {
        Bold
    }
}
