/*
 * Chooses between active and passive monitoring for connected ride recording.
 */
namespace DalleVik.Portable.Models
{
    public enum ConnectedRideRecordingMonitoringTypeEnum
    {
        Active,
        Passive
    }
}
