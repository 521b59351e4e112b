/*
 * Selection message whose guid and overlay name are empty, with map locating off.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class AllEntitiesDeselectedMessage : EntitySelectedMessage
    {
        public AllEntitiesDeselectedMessage() : base("", string.Empty, false)
        {
        }
    }
}
