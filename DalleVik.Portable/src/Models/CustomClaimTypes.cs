/*
 * Names the token claim types used here. Rider ID and roles are namespaced URI claims, and the
 * rest are the standard OpenID Connect claim names, such as sub and email_verified.
 */
namespace DalleVik.Portable.Models
{
    public static class CustomClaimTypes
    {
        public const string RiderId = "https://api.rensarencvc.com/riderId";
        public const string Role = "https://api.rensarencvc.com/roles";
        public const string Nickname = "nickname";
        public const string Name = "name";
        public const string Picture = "picture";
        public const string UpdatedAt = "updated_at";
        public const string Email = "email";
        public const string EmailVerified = "email_verified";
        public const string Sub = "sub";
    }
}
