/*
 * A rider pin type that adds no members of its own to Annotation.
 */
using Splat;

namespace DalleVik.Portable.Models
{
    public class BuddyTrackAnnotation : Annotation
    {
        public BuddyTrackAnnotation()
        {
        }
    }
}
