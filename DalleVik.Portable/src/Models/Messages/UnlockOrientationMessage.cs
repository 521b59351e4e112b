/*
 * Empty message with no data; its type alone is the signal.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class UnlockOrientationMessage
    {
        public UnlockOrientationMessage()
        {
        }
    }
}
