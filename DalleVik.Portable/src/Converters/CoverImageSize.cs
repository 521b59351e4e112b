/*
 * Parameter for EventCoverImageConverter choosing the small or the large cover.
 */
namespace DalleVik.Portable.Converters
{
    public enum CoverImageSize
    {
        Smallest,
        Largest
    }
}
