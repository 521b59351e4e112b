namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// Which side of the map a gauge cluster sits on.
    /// </summary>
    public enum GaugeType
    {
        Left,
        Right
    }
}
