/*
 * Message without data; its type alone separates it from the equally empty
 * RideRecordingStopMessage.
 */
namespace DalleVik.Portable
{
    public class RideRecordingStopFromNotificationMessage
    {
        public RideRecordingStopFromNotificationMessage()
        {

        }
    }
}
