/*
 * Carries the map plugin array for the tools page, holding the caller's array reference as given.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Models.Parameters
{
    public class ToolsPageModelArguments
    {
        public ToolsPageModelArguments(MapPlugin[] mapPlugins)
        {
            MapPlugins = mapPlugins;
        }
        
        public MapPlugin[] MapPlugins { get; private set; }
    }
}
