/*
 * Data-free message; publishing an instance is itself the notification.
 */
namespace DalleVik.Portable
{
    public class EulaDeclineMessage
    {
        public EulaDeclineMessage()
        {
        }
    }
}
