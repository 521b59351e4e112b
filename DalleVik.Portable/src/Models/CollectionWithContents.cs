/*
 * Pairs a collection with its loaded contents. The two-argument constructor stores both
 * references, and the parameterless one leaves them null.
 */
namespace DalleVik.Portable.Models
{
    public class CollectionWithContents
    {
        public Collection Collection { get; set; }
        public CollectionContents Contents { get; set; }

        public CollectionWithContents()
        {

        }

        public CollectionWithContents(Collection collection, CollectionContents items)
        {
            Contents = items;
            Collection = collection;
        }
    }
}
