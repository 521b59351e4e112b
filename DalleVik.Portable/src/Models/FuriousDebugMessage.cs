/*
 * Carries an optional string that defaults to null and is fixed after construction.
 */
namespace DalleVik.Portable.Models
{
    public class FuriousDebugMessage
    {
        public FuriousDebugMessage(string messageValues = null)
        {
            MessageValues = messageValues;
        }

        public string MessageValues { get; private set; }
    }
}
