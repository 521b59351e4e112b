/*
 * Empty message; subscribers react solely to receiving this type.
 */
namespace DalleVik.Portable
{
    public class RideRecordingStopMessage
    {
        public RideRecordingStopMessage()
        {

        }
    }
}
