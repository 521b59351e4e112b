using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DalleVik.Portable.Map.Mapbox
{
    /// <summary>
    /// Index is the layer's position in AllLayers at the time it was cached, which is used as its
    /// z-order.
    /// </summary>
    public class LayerItem<T>
    {
        public T Layer { get; set; }

        public int Index { get; set; }

        public string BaseFilter { get; set; }

        public override string ToString()
        {
            return $"LayerItem@{GetHashCode():X}: {Index} {Layer?.ToString()}";
        }
    }

    public abstract class LayerIterator<T>
    {
        private string cachedStyleUrl = string.Empty;//url of the map style for which cache is built

        //Dictionary<regex, all layers which match the regex expression in the current style file>
        private Dictionary<string, List<LayerItem<T>>> layersCachedByRegex = new Dictionary<string, List<LayerItem<T>>>();

        // iterate over layers which match the pattern and pass each layer to the
        // caller to take some action
        public void ForEachMatchingLayer(Regex pattern, Action<LayerItem<T>> action)
        {
            ////if the cached style url is not same as that of the current style url, rebuild layer cache
            if (cachedStyleUrl != StyleUrl)
            {
                // A style change makes every cached match list stale, because indexes and filters
                // belong to the old style.
                ClearLayerCache();
                cachedStyleUrl = StyleUrl;
            }
            List<LayerItem<T>> results = null;
            string patternStr = pattern.ToString();
            // The cache key is the pattern text, so two Regex objects with the same text share one
            // entry even if their options differ.
            if (!layersCachedByRegex.TryGetValue(patternStr, out results))
            {
                var layers = AllLayers;
                // Nothing is cached here, so a later call tries again once layers are available.
                if (layers == null)
                    return;

                results = new List<LayerItem<T>>();
                for (var i = 0; i < layers.Count; i++)
                {
                    var layer = layers[i];
                    if (pattern.IsMatch(GetId(layer)))
                    {
                        var item = new LayerItem<T>
                        {
                            Index = i,
                            Layer = layer,
                            BaseFilter = GetFilterString(layer)
                        };
                        results.Add(item);
                    }
                }

                // An empty result is cached as well, so a pattern that matched nothing will not be
                // checked again until the style changes.
                layersCachedByRegex[patternStr] = results;
            }

            foreach (var result in results)
            {
                action(result);
            }
        }

        /// <summary>
        /// Returns -1 when nothing matches. For example, layers "road", "trail-a", "trail-b" with
        /// ^trail give 2.
        /// </summary>
        public int GetHighestZOrder(Regex layerPattern)
        {
            int z_order = -1;
            ForEachMatchingLayer(layerPattern, result => { if (result.Index > z_order) z_order = result.Index; });

            return z_order;
        }

        public void ClearLayerCache()
        {
            layersCachedByRegex.Clear();
        }

        ////name/url of the current map style 
        protected abstract string StyleUrl { get; }

        ////layers of the current map style i.e. layers in the current map's style file
        protected abstract IList<T> AllLayers { get; }

        protected abstract string GetFilterString(T layer);

        protected abstract string GetId(T layer);
    }
}
