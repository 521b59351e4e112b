/*
 * Describes one collection entry by entity type, id, owner and share id, keeps its modification
 * date in UTC, and copies itself field by field.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class CollectionItem : ICloneable<CollectionItem>
    {
        public EntityType EntityType { get; set; }
        public Guid Id { get; set; }
        public string OwnerRiderId { get; set; }
        /// <summary>
        /// Subclasses can write this field directly without the setter's conversion, so the getter
        /// converts any non-UTC value again on read.
        /// </summary>
        protected DateTime? lastModifiedDateTime;

        public DateTime? ModificationDate
        {
            get
            {
                DateTime? date = null;
                
                if (lastModifiedDateTime.HasValue)
                {
                    if (lastModifiedDateTime.Value.Kind != DateTimeKind.Utc)
                    {
                        date = lastModifiedDateTime.Value.ToUniversalTime();
                    }
                    else
                    {
                        date = lastModifiedDateTime;
                    }
                }

                return date;
            }
            set
            {
                if (value == null)
                {
                    lastModifiedDateTime = null;
                    return;
                }

                // Local and Unspecified kinds both go through ToUniversalTime, which treats
                // Unspecified as local time; for example, 10:00 Local at UTC+2 is stored as 08:00
                // Utc.
                if (value.Value.Kind != DateTimeKind.Utc)
                {
                    lastModifiedDateTime = value.Value.ToUniversalTime();
                }
                else
                {
                    lastModifiedDateTime = value;
                }
            }
        }
        public Guid? ShareId { get; set; }

        public CollectionItem Clone()
        {
            var clone = new CollectionItem();
            PopulateClone(clone);
            return clone;
        }

        public void PopulateClone(CollectionItem clone)
        {
            clone.EntityType = EntityType;
            clone.Id = Id;
            clone.OwnerRiderId = OwnerRiderId;
            // The value read here is already UTC, so the clone stores it unchanged.
            clone.ModificationDate = ModificationDate;
            clone.ShareId = ShareId;
        }
    }
}
