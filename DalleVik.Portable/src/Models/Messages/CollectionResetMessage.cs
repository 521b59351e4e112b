/*
 * Carries no data, so only the message type itself conveys anything.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class CollectionResetMessage
    {
        public CollectionResetMessage()
        {
        }
    }
}
