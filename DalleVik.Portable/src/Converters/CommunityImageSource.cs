/*
 * Parameter for CommunitySnapshotConverter: Snapshot skips an event's cover image.
 */
namespace DalleVik.Portable.Converters
{
    public enum CommunityImageSource
    {
        CoverImage,
        Snapshot
    }
}
