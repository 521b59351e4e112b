/*
 * Maps an original entity's id to the id of its copy, tagged with the entity type.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class ShareItemCopy
    {
        public EntityType EntityType { get; set; }
        public Guid OriginalId { get; set; }
        public Guid CopyId { get; set; }
    }
}
