namespace DalleVik.Portable.Models.Community.Filters
{
    /// <summary>The community policy in force, as the server sends it.</summary>
    public class CommunityPolicyDto
    {
        public string Version { get; set; }

        public AppSku AppSku { get; set; }

        public string Text { get; set; }

        public CommunityPolicy ToCommunityPolicy()
        {
            return new CommunityPolicy { Version = Version, AppSku = AppSku, Text = Text };
        }
    }
}
