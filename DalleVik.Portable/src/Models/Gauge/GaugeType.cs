/*
 * Kinds of gauge. Undefined is zero, so it is the default when unset.
 */
namespace DalleVik.Portable.Models.Gauge
{
    public enum GaugeType
    {
        Undefined,
        DtcCode,
        Fuel,
        Battery,
        Oil,
        TirePressure,
        Maintenance,
        NextService
    }
}
