/*
 * Message pairing a GUID key string with an entity color; both are set at construction and stay
 * settable afterwards.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class PreviewColorChangeMessage
    {
        public PreviewColorChangeMessage(string guidKey, EntityColor color)
        {
            GuidKey = guidKey;
            Color = color;
        }

        public string GuidKey { get; set; }
        public EntityColor Color { get; set; }
    }
}
