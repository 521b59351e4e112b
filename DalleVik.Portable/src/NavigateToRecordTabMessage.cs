/*
 * Message with no data; its type alone is the signal.
 */
namespace DalleVik.Portable
{
    public class NavigateToRecordTabMessage
    {
        public NavigateToRecordTabMessage()
        {
            
        }
    }
}
