/*
 * Fieldless message; the published instance itself is the event.
 */
namespace DalleVik.Portable
{
    public class RideDrawerClosedMessage
    {
        public RideDrawerClosedMessage()
        {
        }
    }
}
