/*
 * Message with no data; subscribers react only to its type being published.
 */
namespace DalleVik.Portable
{
    public class DisableMultiSelectMessage
    {
        public DisableMultiSelectMessage()
        {

        }
    }
}
