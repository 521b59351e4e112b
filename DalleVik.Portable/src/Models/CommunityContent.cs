/*
 * Bundles likes, comments, ratings and an optional LikeValue for one piece of community content.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class CommunityContent
    {
        public IEnumerable<Like> Likes { get; set; }

        public IEnumerable<CommunityComment> Comments { get; set; }

        public LikeType? LikeValue { get; set; }

        public Rating Ratings { get; set; }
    }
}
