/*
 * Identifies one shared entity by type, id and owning rider, with an optional modification date.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class ShareItem
    {
        public EntityType Type { get; set; }
        public Guid Id { get; set; }
        public string OwnerRiderId { get; set; }
        public DateTime? ModificationDate { get; set;  }
    }
}
