namespace DalleVik.Portable.Models
{
    /// <summary>The first three follow ConnectionState's values, which are cast to this enum.</summary>
    public enum FuriousEventType
    {
        Disconnected,
        Connecting,
        Connected,
        ConnectFailure,
        NewData
    }
}
