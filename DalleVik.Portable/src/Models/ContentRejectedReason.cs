
/*
 * Carries a single reason value for rejected content.
 */
namespace DalleVik.Portable.Models
{
    public class ContentRejectedReason
    {
        public ContentRejectedReasonType Reason { get; set; }
    }
}
