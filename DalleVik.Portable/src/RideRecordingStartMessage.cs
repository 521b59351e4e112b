/*
 * Carries an IsResume flag, given at construction and still writable afterward.
 */
namespace DalleVik.Portable
{
    public class RideRecordingStartMessage
    {
        public RideRecordingStartMessage(bool isResume)
        {
            IsResume = isResume;
        }

        public bool IsResume { get; set; }
    }
}
