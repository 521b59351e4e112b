/*
 * Holds no data; its type alone signals that tracking started.
 */
namespace DalleVik.Portable
{
    public class StartedTrackingMessage
    {
        public StartedTrackingMessage()
        {
        }
    }
}
