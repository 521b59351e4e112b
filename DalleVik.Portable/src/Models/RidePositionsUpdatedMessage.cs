/*
 * Carries one RideRecording, set by the constructor and replaceable through its setter.
 */
namespace DalleVik.Portable.Models
{
    public class RidePositionsUpdatedMessage
    {
        public RidePositionsUpdatedMessage(RideRecording ride)
        {
            Ride = ride;
        }
        public RideRecording Ride { get; set; }
    }
}
