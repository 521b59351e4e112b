/*
 * Numbered vehicle command codes; zero, the default, matches no member.
 */
namespace DalleVik.RemoteOperations.Models
{
    public enum VehicleCommandCodes
    {
        Undefined = -1,
        RemoteWake = 23,
        LocationSecurity = 4001,
        BumpAlert = 4002,
        IgnitionSecurity = 4003,
        /// <summary>
        /// Implicitly 4004, one past IgnitionSecurity.
        /// </summary>
        RemoteBlinkLights
    }
}
