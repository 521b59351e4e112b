/*
 * Summarizes a community item by id, name, description, linked entity and modification date; the
 * id may be null.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class MyCommunityItem
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public CommunityLinkedItem LinkedItem { get; set; }
        public DateTime? ModificationDate { get; set; }
    }
}
