/*
 * Unit system chosen in settings: metric or US standard.
 */
namespace DalleVik.Portable.PageModels
{
    public enum SettingsPageMetricEnum
    {
        Metric,
        USStandard
    }
}
