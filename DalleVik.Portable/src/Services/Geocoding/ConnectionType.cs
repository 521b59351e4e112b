namespace DalleVik.Portable.Services.Geocoding
{
    /// <summary>
    /// The kind of network the phone is on.
    /// </summary>
    public enum ConnectionType
    {
        WiFi,
    }
}
