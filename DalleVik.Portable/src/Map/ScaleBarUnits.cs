/*
 * Lists the imperial and metric distance units a map scale bar can show.
 */
namespace DalleVik.Portable.Map
{
    public enum ScaleBarUnits
    {
        Feet,
        Miles,
        Meters,
        Kilometers,
    }
}
