using System.Collections.Generic;
using System.Text.RegularExpressions;

using DalleVik.Portable.Map.Animations;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Map
{
    /// <summary>
    /// Operations on the live Mapbox style. Layer and source calls take effect only once StyleReady
    /// is true.
    /// </summary>
    public interface IMapbox
    {
        bool StyleReady { get; }

        /// <summary>
        /// Gets the mapbox features for all of the layers specified with the search thresholds.
        /// </summary>
        /// <param name="point"><see cref="ILatLon"/> The coordinate sources will be search around.</param>
        /// <param name="layerPattern"><see cref="Regex"/> The layer names to search for ie 't.*' will search all layers that start with the letter t ex. "trails".</param>
        /// <param name="radius">The distance in pixels to search around. This means x pixels from the inputed ILatLon point will get searched for sources. (Below 10 might cause feature searching issues).</param>
        /// <returns><see cref="IEnumerable{T}"/> containing mapbox <see cref="MapFeature"/>.</returns>
        IEnumerable<MapFeature> GetFeaturesAroundPoint(ILatLon point, Regex layerPattern, float radius = 10f);

        /// <summary>
        /// Gets the mapbox featureIDs for all of the layers specified in the screen rectangle.
        /// </summary>
        /// <param name="layerPattern"><see cref="Regex"/> The layer names to search for ie 't.*' will search all layers that start with the letter t ex. "trails".</param>
        /// <returns><see cref="IEnumerable{T}"/> containing mapbox FeatureID strings.</returns>
        IEnumerable<string> GetFeatureIDsInsideRectangle(double x, double y, double width, double height, Regex layerPattern);

        /// <summary>
        /// Gets the index of the highest layer specified with the layer pattern
        /// </summary>
        /// <param name="layerPattern">Layer regex of layers whose zOrder you are trying to determine</param>
        /// <returns>A value of 0 or greater indicates the index of a layer that matches the layer pattern</returns>
        int GetHighestZOrder(Regex layerPattern);

        /// <summary>
        /// Binds layers found by using the provided regex to the provided source.
        /// </summary>
        /// <param name="layerPattern"><see cref="Regex"/> The layer names to search for ie 't.*' will search all layers that start with the letter t ex. "trails".</param>
        /// <param name="sourceName">The name of the source that will have features added to it.</param>
        void BindLayersToSource(Regex layerPattern, string sourceName);

        void AddLayerIfAbsent(string layerName, string sourceName, RasterLayerStyle style);

        void RemoveLayerIfPresent(string layerName);

        void AddVectorSourceIfAbsent(string sourceName);

        void AddRasterSourceIfAbsent(string sourceName, string[] tileUrls);

        /// <summary>
        /// Features go to the named source; layers bound to that source render them.
        /// </summary>
        void SetFeatures(string sourceName, IList<FeatureHandler> features);

        void ShowLayers(Regex layerPattern, bool visible);

        /// <summary>
        /// The predicate value chooses which trail features get the changed opacity.
        /// </summary>
        void SetTrailLayerLineOpacity(Regex layerPattern, string predicateValue);

        void SetDesignatedTrailLayerLineOpacity(Regex layerPattern, bool isOpaque);

        void ShowFeatures(Regex layerPattern, IEnumerable<FilterProperty> variables);

        /// <summary>
        /// Takes several animators at once so a group starts together; an empty call does nothing.
        /// </summary>
        void StartLayerAnimators(params ILayerAnimator[] layerAnimators);

        void StopLayerAnimators(params ILayerAnimator[] layerAnimators);
        /// <summary>
        /// Stop followed by start, resetting each animator to its beginning.
        /// </summary>
        void RestartLayerAnimators(params ILayerAnimator[] layerAnimators);
    }
}
