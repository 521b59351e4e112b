/*
 * Gives each LayerSelector in an observed collection its own LayerSelectorMirror, all sharing one
 * map and one dynamic source name. The source name may be null, in which case layer binding is
 * skipped.
 */
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Map.Mapbox
{
    public class LayerSelectorCollectionMirror : ObservableCollectionMirror<LayerSelector>
    {
        private readonly IMapbox map;
        private readonly string dynamicSourceName;

        public LayerSelectorCollectionMirror(IMapbox map, string dynamicSourceName)
        {
            this.map = map;
            this.dynamicSourceName = dynamicSourceName;
        }

        protected override IMirror CreateItemMirror(LayerSelector item)
        {
            return new LayerSelectorMirror(map, item, dynamicSourceName);
        }
    }
}
