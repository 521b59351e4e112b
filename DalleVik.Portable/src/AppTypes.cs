/*
 * Small shared types: connection states, vehicle type names, a server environment entry for the
 * developer settings, and the signed-in user's profile.
 */
using System.Collections.Generic;

namespace DalleVik.Portable
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// Unknown is the zero value, so a field that was never set reads as Unknown.
    /// </summary>
    public enum VehicleType
    {
        Unknown,
        ORV,
        ATV,
        RZR,
        RGR,
        UTV,
        SXS,
        GEM,
        GEN,
        Snow,
        SnowGeneric,
        Motorcycle,
        IND,
        VIC,
        SLG,
        SS,
        Other
    }

    /// <summary>
    /// One server the app can be pointed at (the developer settings list them).
    /// </summary>
    public class ServerEnvironmentInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public AppEnvironment Environment { get; set; }
    }

    /// <summary>
    /// The signed-in user's profile as the sign-in service hands it over.
    /// </summary>
    public class UserProfileDetail
    {
        public string UserId { get; set; }

        public string RiderId { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Referrer { get; set; }

        /// <summary>
        /// Starts as an empty list, so roles can be added or enumerated without a null check;
        /// IdentityTypes has no such default and can be null.
        /// </summary>
        public List<string> Roles { get; set; } = new List<string>();

        public string Connection { get; set; }

        public bool EmailVerified { get; set; }

        public string ClientID { get; set; }

        public string Provider { get; set; }

        public string Picture { get; set; }

        public string Nickname { get; set; }

        public List<string> IdentityTypes { get; set; }

        public System.DateTime? CreatedAt { get; set; }

        public string PortalApiCookies { get; set; }
    }
}
