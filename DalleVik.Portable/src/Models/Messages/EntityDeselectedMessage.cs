/*
 * Carries only an overlay name, fixed at construction through a get-only property.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class EntityDeselectedMessage
    {
        public EntityDeselectedMessage(string overlayName)
        {
            OverlayName = overlayName;
        }

        public string OverlayName { get; }
    }
}
