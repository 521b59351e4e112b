/*
 * Pairs a LikeType with the number of likes of that type.
 */
namespace DalleVik.Portable.Models
{
    public class Like
    {
        public LikeType Type { get; set; }

        public int Count { get; set; }
    }
}
