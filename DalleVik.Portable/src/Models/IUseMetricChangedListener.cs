/*
 * A listener that is given the new value when the metric-units setting changes.
 */
namespace DalleVik.Portable.Models
{
    public interface IUseMetricChangedListener
    {
        void UseMetricChanged(bool newUseMetric);
    }
}
