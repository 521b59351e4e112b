/*
 * Map plugin switch that also exposes the overlay it toggles.
 */
using DalleVik.Portable.Map.Mapbox;

namespace DalleVik.Portable.PageModels
{
    public interface IMapPluginWithShowOnMapSwitch : IMapPluginWithSwitch
    {
        MapOverlay SwitchableOverlay { get; }
    }
}
