/*
 * Turns one collection item into an EntitySelectedMessage built from three parts: its Id as a
 * string, the overlay name of its EntityType, and false. A null item gives null.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.Extensions
{
    public static class CollectionItemExtensions
    {
        public static EntitySelectedMessage ToEntitySelectedMessage(this CollectionItem collectionItem)
        {
            if (collectionItem == null)
                return null;
            return new EntitySelectedMessage(collectionItem.Id.ToString(), collectionItem.EntityType.ToOverlayName(), false);
        }
    }
}
