using DalleVik.Portable.Models;

namespace DalleVik.Portable.Extensions
{
    public static class EntityTypeExtensions
    {
        /// <summary>
        /// The map overlays are named for the model types they show (EntitySelectedMessage); tracked rides are RideRecordings.
        /// </summary>
        public static string ToOverlayName(this EntityType entityType) => entityType == EntityType.TrackedRide ? nameof(RideRecording) : entityType.ToString();
    }
}
