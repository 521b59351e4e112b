/*
 * Holds a policy text with its version string and app SKU.
 */
namespace DalleVik.Portable.Models
{
    public class CommunityPolicy
    {
        public string Version { get; set; }
        public AppSku AppSku { get; set; }
        public string Text { get; set; }
    }
}
