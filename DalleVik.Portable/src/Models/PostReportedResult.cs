/*
 * Carries the id of the community item that was reported.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class PostReportedResult
    {
        public Guid CommunityItemId { get; set; }
    }
}
