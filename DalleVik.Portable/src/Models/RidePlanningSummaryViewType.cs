/*
 * Summary view kinds; Standard, Info and PointOfInterest are aliases of Default, so all four are
 * zero.
 */
namespace DalleVik.Portable.Models
{
    public enum RidePlanningSummaryViewType
    {
        Default,
        Standard = Default,
        AdHoc,
        ControlPoint,
        RideArea,
        Info = Default,
        PointOfInterest = Default,
    }
}
