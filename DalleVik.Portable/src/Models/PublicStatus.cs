namespace DalleVik.Portable.Models
{
    /// <summary>Whether a waypoint is shown to other riders.</summary>
    public enum PublicStatus
    {
        Private,
        Public
    }
}
