/*
 * Show-on-map switch plugin that also reports whether its layer switch is visible.
 */
namespace DalleVik.Portable.PageModels
{
    public interface IMapPluginWithMapLayersSwitch : IMapPluginWithShowOnMapSwitch
    {
        bool MapLayerSwitchVisible { get; }
    }
}
