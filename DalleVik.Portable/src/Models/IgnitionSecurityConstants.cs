/*
 * Holds one static key string whose value is the same text as its field name.
 */
namespace DalleVik.Portable.Models
{
    public class IgnitionSecurityConstants
    {
        public static string BypassIgnitionSecurityInfo = "BypassIgnitionSecurityInfo";
    }
}
