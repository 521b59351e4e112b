/*
 * Carries the id of the community item that was deleted.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class PostDeletedResult
    {
        public Guid CommunityItemId { get; set; }
    }
}
