/*
 * Carries one community comment with its author and creation time. Replies nests further comments,
 * and ParentId is null where no parent is set.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class CommunityComment
    {
        public Guid Guid { get; set; }

        public Guid? ParentId { get; set; }
        public string RiderId { get; set; }
        public string UserName { get; set; }
        public DateTime? CreationDate { get; set; }
        public string Comment { get; set; }
        public IEnumerable<CommunityComment> Replies { get; set; }
    }
}
