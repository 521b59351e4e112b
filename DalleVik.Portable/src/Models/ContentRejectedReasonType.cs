/*
 * Reasons content can be rejected: profanity, a link, or an unknown reason.
 */
namespace DalleVik.Portable.Models
{
    public enum ContentRejectedReasonType
    {
        ContainsProfanity,
        ContainsLink,
        Unknown
    }
}
