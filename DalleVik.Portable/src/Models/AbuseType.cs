/*
 * Categorizes reported abuse; Offensive is declared first, so it is the zero default.
 */
namespace DalleVik.Portable.Models
{
    public enum AbuseType
    {
        Offensive,
        None
    }
}
