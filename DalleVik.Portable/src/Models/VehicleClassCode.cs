/*
 * Short vehicle class codes. IND is zero and so is the default when unset.
 */
namespace DalleVik.Portable.Models
{
    public enum VehicleClassCode
    {
        IND,
        VIC,
        SLG,
        SNO,
        RZR,
        LEV,
        COM,
        RGR,
        ATV,
        ORV,
        ACE,
        GRL,
        TSL
    }
}
