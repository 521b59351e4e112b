namespace DalleVik.Portable.Models
{
    /// <summary>Member names are the role names the sign-in service gives.</summary>
    public enum UserRole
    {
        ROLE_PreviewFeatureUser
    }
}
