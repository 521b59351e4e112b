/*
 * Holds no fields, so receiving an instance is the whole signal.
 */
namespace DalleVik.Portable
{
    public class DismissActionsMessage
    {
        public DismissActionsMessage()
        {
        }
    }
}
