using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// What a sign-in gave back: the tokens and the rider's profile, or the error.
    /// </summary>
    public class AuthLoginResult
    {
        public bool IsError { get; set; }
        public string Error { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string IdentityToken { get; set; }
        public UserProfileDetail Profile { get; set; }
    }
}
