/*
 * Wraps one ConnectionType value; the constructor sets it, and the public setter still allows
 * changing it afterward.
 */
using DalleVik.Portable.Services.Geocoding;

namespace DalleVik.Portable
{
    public class ConnectionChangedMessage
    {
        public ConnectionChangedMessage(ConnectionType connection)
        {
            Connection = connection;
        }
        public ConnectionType Connection { get; set; }
    }
}
