/*
 * Points to another entity by its id and entity type.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class CommunityLinkedItem
    {
        public Guid Id { get; set; }
        public EntityType EntityType { get; set; }
    }
}
