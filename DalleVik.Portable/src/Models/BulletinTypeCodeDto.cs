/*
 * Bulletin type codes carried in transfer objects; A is declared first, so it is the zero default.
 */
namespace DalleVik.Portable.Models
{
    public enum BulletinTypeCodeDto
    {
        A,
        E,
        PC,
        R,
        S
    }
}
