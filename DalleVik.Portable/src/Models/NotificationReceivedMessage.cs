/*
 * Carries a FromBackground flag that defaults to false and stays settable after construction.
 */
namespace DalleVik.Portable.Models
{
    public  class NotificationReceivedMessage
    {
        public NotificationReceivedMessage(bool fromBackground =false)
        {
            FromBackground = fromBackground;
        }

        public bool FromBackground { get; set; }
    }
}
