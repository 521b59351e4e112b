/*
 * Payload-free message: it has no members, so receivers can only match on its type.
 */
namespace DalleVik.Portable
{
    public class ConditionReportSubmittedMessage
    {
        public ConditionReportSubmittedMessage()
        {
        }
    }
}
