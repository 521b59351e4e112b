/*
 * Helmet behaviors with fixed codes: no start, limit speed, or warning only.
 */
namespace DalleVik.Portable.Models
{
    public enum HelmetBehaviorsEnum
    {
        NoStart = 0,
        LimitSpeed = 1,
        WarningOnly = 2
    }
}
