/*
 * Keeps one named map source in step with a collection of MapFeature items. Each item gets a
 * FeatureHandler from the subclass. Any change to a single feature, or to the set of mirrors,
 * pushes the whole current handler list to the map.
 */
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Map.Mapbox
{
    public abstract class FeatureCollectionMirror : ObservableCollectionMirror<MapFeature>
    {
        readonly Debouncer<IEnumerable<IMirror>> updateMapboxFeatures;

        public IMapbox Mapbox { get; private set; }

        public FeatureCollectionMirror(IMapbox map, string sourceName, IThreadInvocationHelper mainThread)
        {
            Mapbox = map;
            // The Debouncer is given 50 and the main-thread helper, so calls that come close
            // together collapse into one SetFeatures call; OfType drops any mirror that is not a
            // FeatureHandler.
            updateMapboxFeatures = new Debouncer<IEnumerable<IMirror>>(mirrors =>
            {
                var featuresChanged = mirrors.OfType<FeatureHandler>().ToList();
                map.SetFeatures(sourceName, featuresChanged);
            }, 50, mainThread);
        }

        public void UpdateFeatures()
        {
            updateMapboxFeatures.Invoke(ItemMirrors);
        }

        protected abstract FeatureHandler CreateFeatureMirror(MapFeature feature);

        protected override sealed IMirror CreateItemMirror(MapFeature item)
        {
            var mirror = CreateFeatureMirror(item);
            // Wiring the callback here means every subclass handler reports its own changes
            // through the same debounced update.
            mirror.FeatureChangedAction = UpdateFeatures;
            return mirror;
        }

        protected override void OnItemMirrorsChanged()
        {
            UpdateFeatures();
        }
    }
}
