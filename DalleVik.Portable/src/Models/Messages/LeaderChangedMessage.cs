/*
 * Holds one settable integer leader id, zero until assigned.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class LeaderChangedMessage
    {
        public int NewLeaderId { get; set; }
    }
}
