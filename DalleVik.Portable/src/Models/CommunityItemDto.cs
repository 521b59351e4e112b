/*
 * The server's shape for a rider's community post and the entity it links to, converted into a
 * MyCommunityItem. ConvertToModel copies the fields directly and rebuilds the linked item only
 * when one is present.
 */
using System;

namespace DalleVik.Portable.Models
{
    /// <summary>A rider's own community post, pointing at the entity it shares.</summary>
    public class CommunityItemDto
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public CommunityLinkedItemDto LinkedItem { get; set; }

        public DateTime? ModificationDate { get; set; }

        public MyCommunityItem ConvertToModel()
        {
            // A null LinkedItem stays null; otherwise its Id and EntityType go into a new
            // CommunityLinkedItem.
            return new MyCommunityItem
            {
                Id = Id,
                Name = Name,
                Description = Description,
                LinkedItem = LinkedItem == null ? null : new CommunityLinkedItem { Id = LinkedItem.Id, EntityType = LinkedItem.EntityType },
                ModificationDate = ModificationDate
            };
        }
    }

    public class CommunityLinkedItemDto
    {
        public Guid Id { get; set; }

        public EntityType EntityType { get; set; }
    }
}
