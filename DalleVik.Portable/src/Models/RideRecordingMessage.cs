/*
 * Carries one boolean recording state, which stays settable after construction.
 */
namespace DalleVik.Portable.Models
{
    public class RideRecordingMessage
    {
        public RideRecordingMessage(bool isRecording)
        {
            IsRecording = isRecording;
        }

        public bool IsRecording { get; set; }
    }
}
