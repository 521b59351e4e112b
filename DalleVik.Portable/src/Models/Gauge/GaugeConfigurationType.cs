/*
 * Gauge layout configurations, one per short code listed below.
 */
namespace DalleVik.Portable.Models.Gauge
{
    public enum GaugeConfigurationType
    {
        ORV,
        IND,
        SLG,
        EV,
        SNO,
        GEN
    }
}
