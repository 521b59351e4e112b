/*
 * Adapts a native Android Mapbox map to the shared IMapbox interface. It adds and removes sources
 * and layers, pushes GeoJSON features, and sets visibility, filters and opacity. It also runs hit
 * tests and starts or stops layer animations. Most mutating calls are wrapped in OnMainThread, and
 * most operations return with no effect while StyleReady is false, because the style has to be
 * loaded before it can be changed. Regex layer lookups go through a DroidLayerIterator over the
 * same map, and its cache is cleared whenever StyleReady drops from true to false.
 */
using Android.App;
using Android.Graphics;
using Android.Widget;
using Com.Mapbox.Mapboxsdk.Maps;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map;
using DalleVik.Portable.Map.Animations;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using Java.Lang;
using Splat;
using System.Text.RegularExpressions;
using DalleVik.Droid.Extensions;
using Xamarin.Forms;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;

using AnimationExtensions = Xamarin.Forms.AnimationExtensions;
using IAnimatable = Xamarin.Forms.IAnimatable;
using System;
using Android.Content;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Runtime;
using DalleVik.Portable.PageModels;
using System.Threading;

namespace DalleVik.Droid.Map.Mapbox
{
    public class DroidMapbox : IMapbox, IEnableLogger
    {
        [Register("INFINITE")]
        public const int Infinite = -1;
        private readonly MapboxMap mapbox;

        /// <summary>
        /// Layer lookup helper bound to this map; BindLayersToSource updates the result entries it
        /// hands out in place.
        /// </summary>
        private DroidLayerIterator layers;

        /// <summary>
        /// OnMainThread uses this to post work when the caller is not on managed thread 1.
        /// </summary>
        private IThreadInvocationHelper mainThread;

        public DroidMapbox(MapboxMap map, IThreadInvocationHelper mainThread)
        {
            this.mapbox = map;
            this.mainThread = mainThread;
            this.layers = new DroidLayerIterator(this.mapbox);
        }

        /// <summary>
        ///     We cannot modify the mapbox until the style has loaded
        /// </summary>
        bool styleReady;

        public bool StyleReady
        {
            get => this.styleReady;
            set
            {
                // Only a true-to-false change clears the cache, so layer results found under the
                // unloaded style are not reused; setting the same value, or going from false to
                // true, leaves the cache alone.
                if (value != this.styleReady && !value)
                    this.layers.ClearLayerCache();
                this.styleReady = value;
            }
        }

        public void BindLayersToSource(Regex layerPattern, string sourceName)
        {
            this.OnMainThread(() =>
            {
                // Checked inside the action, so it reflects the flag at the time the action
                // actually runs.
                if (!this.StyleReady) return;
                this.layers.ForEachMatchingLayer(layerPattern,
                    result =>
                    {
                        var layer = result.Layer;
                        Com.Mapbox.Mapboxsdk.Style.Layers.Layer newLayer = null;
                        // CloneWithSource reports success through its return value and gives the
                        // new layer through the out value; a null layer gives a null result, which
                        // also fails the check below.
                        var cloned = layer?.CloneWithSource(sourceName, out newLayer);
                        if (newLayer == null || cloned != true) return;

                        // Ensures we aren't holding on to old copies.
                        this.mapbox.Style.RemoveLayer(layer);
                        // Inserting at the old index after the removal puts the clone where the
                        // original sat in the draw order. The cached result is then pointed at the
                        // clone, so later pattern calls see the live layer before the old wrapper
                        // is disposed.
                        this.mapbox.Style.AddLayerAt(newLayer, result.Index);
                        result.Layer = newLayer;
                        layer.Dispose();
                    });
            });
        }

        public void AddLayerIfAbsent(string layerName, string sourceName, RasterLayerStyle style)
        {
            OnMainThread(() =>
            {
                // The HasLayer check makes repeated calls do nothing once a layer with this name
                // exists.
                if (!this.StyleReady || this.HasLayer(layerName)) return;

                Android.Util.Log.Info("tag", "=== Add Layer " + layerName + " " + sourceName);
                var layer = new Com.Mapbox.Mapboxsdk.Style.Layers.RasterLayer(layerName, sourceName);
                // Only the opacity from RasterLayerStyle is applied, and AddLayer takes no index,
                // so the layer goes on top of the current stack.
                layer.SetProperties(
                    Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.RasterOpacity(new Float(style.Opacity))
                );
                this.mapbox.Style.AddLayer(layer);
            });
        }

        /// <summary>
        ///     Remove the layer
        /// </summary>
        /// <param name="layerName"></param>
        public void RemoveLayerIfPresent(string layerName)
        {
            this.OnMainThread(() =>
            {
                if (!this.StyleReady || !this.HasLayer(layerName)) return;

                this.mapbox.Style.RemoveLayer(layerName);
            });
        }

        public void AddRasterSourceIfAbsent(string sourceName, string[] tileUrls)
        {
            this.OnMainThread(() =>
            {
                if (!this.StyleReady) return;
                // Only an existing RasterSource under this name counts as present; a missing
                // source, or a source of another type, leads to a new raster source being added.
                var src = this.mapbox.Style.GetSource(sourceName);
                if (src is Com.Mapbox.Mapboxsdk.Style.Sources.RasterSource)
                    return;

                // The first argument is the TileJSON spec version; tileUrls are the tile URL
                // templates the source loads from.
                var tileSet = new Com.Mapbox.Mapboxsdk.Style.Sources.TileSet("2.0.0", tileUrls);
                var source = new Com.Mapbox.Mapboxsdk.Style.Sources.RasterSource(sourceName, tileSet);
                this.mapbox.Style.AddSource(source);
            });
        }

        public void AddVectorSourceIfAbsent(string sourceName)
        {
            this.OnMainThread(() =>
            {
                if (!this.StyleReady) return;
                // UpsertSource creates an empty GeoJsonSource if none exists; its return value is
                // not needed here.
                this.UpsertSource(sourceName);
            });
        }

        public void SetFeatures(string sourceName, IList<FeatureHandler> featureHandlers)
        {
            this.OnMainThread(() =>
            {
                if (!this.StyleReady || featureHandlers == null) return;

                // Reuses the named GeoJSON source or creates it; null means there is no style or
                // the lookup failed, and then nothing is sent.
                var source = this.UpsertSource(sourceName);
                if (source != null)
                {
                    // One native feature per handler, in list order; an empty list produces an
                    // empty collection, which replaces whatever the source held.
                    var featureCount = featureHandlers.Count();
                    var targetArray = new Com.Mapbox.Geojson.Feature[featureCount];
                    for (var i = 0; i < featureCount; i++)
                    {
                        var fh = featureHandlers[i];
                        targetArray[i] = (Com.Mapbox.Geojson.Feature)fh.CreateNativeMapFeature();
                    }

                    var featureCollection = Com.Mapbox.Geojson.FeatureCollection.FromFeatures(targetArray);
                    // Cleanup
                    foreach (var item in targetArray)
                    {
                        item.Dispose();
                    }

                    source.SetGeoJson(featureCollection);
                    // The collection wrapper is released once the source has been given the data.
                    featureCollection.Dispose();
                }
            });
        }

        /// <summary>
        ///     Enables or disables a layer visibility
        /// </summary>
        /// <param name="layerPattern"></param>
        /// <param name="visible"></param>
        public void ShowLayers(Regex layerPattern, bool visible)
        {
            this.OnMainThread(() =>
            {
                if (!this.StyleReady) return;
                // Hidden layers stay in the style and keep their cached entries; only the
                // visibility layout property changes.
                this.layers.ForEachMatchingLayer(layerPattern,
                    result => result.Layer.SetProperties(
                        Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.Visibility(visible ? "visible" : "none")
                    ));
            });
        }

        public void SetTrailLayerLineOpacity(Regex layerPattern, string predicateValue)
        {
            if (!this.StyleReady) return;
            this.OnMainThread(() =>
            {
                this.layers.ForEachMatchingLayer(layerPattern,
                    result =>
                    {
                        // Only line layers are changed; other matching layer types are skipped.
                        // The opacity is a data-driven expression, so Mapbox evaluates it for each
                        // feature.
                        if (result.Layer is Com.Mapbox.Mapboxsdk.Style.Layers.LineLayer lineLayer)
                        {
                            var opacityDebugOuput = TrailOpacityMapPlugin.ShowOpacityDebugOutput;
                            lineLayer.SetProperties(
                                Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.LineOpacity(
                                    this.GetTrailOpacityExpression(predicateValue)
                                )
                            );
                        }
                    });
            });
        }

        public void SetDesignatedTrailLayerLineOpacity(Regex layerPattern, bool isOpaque)
        {
            if (!this.StyleReady) return;
            this.OnMainThread(() =>
            {
                this.layers.ForEachMatchingLayer(layerPattern,
                    result =>
                    {
                        if (result.Layer is Com.Mapbox.Mapboxsdk.Style.Layers.LineLayer lineLayer)
                        {
                            var opacityDebugOuput = TrailOpacityMapPlugin.ShowOpacityDebugOutput;
                            // true gives an opacity of 0.2, false gives 1.0.
                            Java.Lang.Float lineOpacity = isOpaque ? new Java.Lang.Float(0.2) : new Java.Lang.Float(1.0);
                            lineLayer.SetProperties(
                                Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.LineOpacity(lineOpacity)
                            );
                        }
                    });
            });
        }

        public void ShowFeatures(Regex layerPattern, IEnumerable<FilterProperty> variables)
        {
            this.OnMainThread(() =>
            {
                // An empty set of variables leaves every filter as it is; variables is enumerated
                // again for each matching layer.
                if (!this.StyleReady || !variables.Any()) return;

                this.layers.ForEachMatchingLayer(layerPattern, result =>
                {
                    var newFilter = result.BaseFilter;
                    // A layer with no base filter string is left unchanged.
                    if (newFilter != null)
                    {
                        var displayString = newFilter;
                        // Every occurrence of each Name is replaced by its Value in double quotes.
                        // For Name kind and Value trail, the text "kind" becomes ""trail"", and
                        // the next step collapses the doubled quotes to "trail".
                        foreach (var prop in variables)
                        {
                            var replacementString = "\"" + prop.Value + "\"";

                            displayString = displayString.Replace(prop.Name, replacementString);
                        }

                        displayString = displayString.Replace("\"\"", "\"");

                        displayString = displayString.Replace("filter-==", "filter-in");

                        result.Layer.SetFilterString(displayString);
                    }
                });
            });
        }

        #region Hit Testing

        /// <summary>
        ///     Determines which features are located at a particular geographic
        ///     location.
        /// </summary>
        /// <param name="point">Geographic location to look at</param>
        /// <param name="layerPattern">
        ///     You can specify the pattern that layer names must satisfy for the
        ///     vertices to be included in the result.
        /// </param>
        /// <returns></returns>
        public IEnumerable<MapFeature> GetFeaturesAroundPoint(
            ILatLon point,
            Regex layerPattern,
            float radius = 10
        )
        {
            // Runs on the calling thread, not through OnMainThread.
            if (!this.StyleReady) return new MapFeature[0];

            var nativePoint = point.ToLatLng();
            var screenSpace = this.mapbox.Projection.ToScreenLocation(nativePoint);

            var selectableLayers = this.SelectableLayersFromPattern(layerPattern).ToList();
            // radius is in density-independent pixels, and ApplyDimension scales it to screen
            // pixels. For example, 10 dp at density 2.0 is 20 px, which gives a 40 by 40 px square
            // centred on the point.
            var screenRadius = Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, radius,
                Android.App.Application.Context.Resources.DisplayMetrics);
            var area = new RectF(screenSpace.X - screenRadius, screenSpace.Y - screenRadius,
                screenSpace.X + screenRadius, screenSpace.Y + screenRadius);

            selectableLayers.Add("popupLayer"); // This is here in order to filter PopUps when a GeoJSON feature is touched.

            // Results that are not Feature objects become null and are dropped. The sequence is
            // lazy, so the conversion runs when the caller enumerates it.
            return this.mapbox.QueryRenderedFeatures(area, selectableLayers.ToArray())
                .Select(x => this.DefaultToFeature(x)).Where(x => x != null);
        }

        /// <summary>
        ///     Determines which features are located inside a rectangle.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetFeatureIDsInsideRectangle(
            double x,
            double y,
            double width,
            double height,
            Regex pattern
        )
        {
            if (!this.StyleReady) return new List<string>();
            var screenSpaceInsideRect = new RectF((float)x, (float)y, (float)width, (float)height);

            var selectableLayers = this.SelectableLayersFromPattern(pattern).ToList();

            var rawFeatures = this.mapbox.QueryRenderedFeatures(screenSpaceInsideRect, selectableLayers.ToArray());

            var pointIDs = new List<string>();
            foreach (var pointAsJsonObject in rawFeatures)
                try
                {
                    // Each rendered feature is written out as GeoJSON text and its properties.id
                    // is read. Malformed JSON throws JsonReaderException and a missing properties
                    // object throws NullReferenceException, and the loop skips both cases.
                    var pointID =
                        (string)JObject.Parse(pointAsJsonObject.ToJson())["properties"][
                            "id"]; // hardcoded but, for the time being, it is ok, size geojson points !!! 
                    // Contains keeps the list free of duplicates, so a feature returned more than
                    // once, for example by several layers or tiles, yields its id once, in
                    // first-seen order.
                    if (!pointIDs.Contains(pointID)) pointIDs.Add(pointID);
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    continue;
                }
                catch (NullReferenceException)
                {
                    continue;
                }

            return pointIDs;
        }

        #endregion

        #region Layers

        public int GetHighestZOrder(Regex layerPattern)
        {
            // Delegates entirely to the layer iterator.
            return this.layers.GetHighestZOrder(layerPattern);
        }

        #endregion

        #region Layer Animations

        public void StartLayerAnimators(params ILayerAnimator[] layerAnimators)
        {
            // Unlike most methods here, this does not go through OnMainThread, so it runs on the
            // calling thread.
            if (!this.StyleReady || layerAnimators == null) return;
            // Each animator is applied to every layer its selector pattern matches, with one
            // Xamarin.Forms animation per layer.
            foreach (var layerAnimator in layerAnimators)
                this.layers.ForEachMatchingLayer(
                    layerAnimator.LayerSelector.Pattern,
                    layerItem =>
                    {
                        try
                        {
                            var animation = layerAnimator.CreateXFAnimationForLayer(layerItem.Layer);
                            // The animator is the owner and its Name is the handle, the same pair
                            // StopLayerAnimators uses. Item2 is passed as the easing and Item3 as
                            // the finished callback. A null animation is not committed.
                            animation.Item1?.Commit(layerAnimator, layerAnimator.Name, layerAnimator.Rate,
                                layerAnimator.Duration, animation.Item2, animation.Item3, layerAnimator.Repeat);
                        }
                        catch
                        {
                            // Any exception is logged, and iteration continues with the next
                            // layer.
                            this.Log().Warn("Layer Animatior " + layerAnimator.Name + " failed to start animation");
                        }
                    });
        }

        public void StopLayerAnimators(params ILayerAnimator[] layerAnimators)
        {
            if (layerAnimators == null) return;
            foreach (var layerAnimator in layerAnimators)
                try
                {
                    // Animations are looked up by the animator as owner and its Name as handle,
                    // matching the pair used at commit time.
                    if (AnimationExtensions.AnimationIsRunning(layerAnimator, layerAnimator.Name))
                        AnimationExtensions.AbortAnimation(layerAnimator, layerAnimator.Name);
                }
                catch
                {
                    this.Log().Warn("Layer Animatior " + layerAnimator.Name + " failed to stop animation");
                }
        }

        public void RestartLayerAnimators(params ILayerAnimator[] layerAnimators)
        {
            // Stopping first lets the animations be committed again against the layers that match
            // now.
            this.StopLayerAnimators(layerAnimators);
            this.StartLayerAnimators(layerAnimators);
        }

        #endregion

        private void OnMainThread(Action action)
        {
            // Managed thread 1 is treated as the UI thread: work there runs at once and
            // synchronously. Any other caller has the work posted through BeginInvoke, so it
            // cannot rely on the change having happened when the method returns.
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == 1) action();
            else this.mainThread.BeginInvoke(action);
        }

        #region Style Manipulations

        private Com.Mapbox.Mapboxsdk.Style.Sources.GeoJsonSource UpsertSource(string sourceName)
        {
            // Returns null when there is no map or no loaded style.
            if (this.mapbox?.Style == null) return null;
            try
            {
                // If a source of another type has this name, the cast gives null and a new
                // GeoJsonSource with the same name is attempted. Any exception from the lookup or
                // the add is swallowed and null is returned.
                var existing = this.mapbox.Style?.GetSource(sourceName) as Com.Mapbox.Mapboxsdk.Style.Sources.GeoJsonSource;
                if (existing == null)
                {
                    existing = new Com.Mapbox.Mapboxsdk.Style.Sources.GeoJsonSource(sourceName);
                    this.mapbox.Style.AddSource(existing);
                }

                return existing;
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        private bool HasLayer(string layerName)
        {
            // Expects Style to be set; every caller checks StyleReady first.
            return this.mapbox.Style.GetLayer(layerName) != null;
        }

        /// <summary>
        ///     Returns the list of layers with names matching a certain pattern.
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        private string[] SelectableLayersFromPattern(Regex pattern)
        {
            var output = new List<string>();
            // Collects the ids of matching layers in iterator order; an empty array means no layer
            // matched.
            this.layers.ForEachMatchingLayer(pattern, result => output.Add(result.Layer.Id));
            return output.ToArray();
        }

        #endregion

        /// <summary>
        ///     Extraction of Mapbox.Feature into our own representation
        /// </summary>
        /// <param name="native"></param>
        /// <returns></returns>
        private MapFeature DefaultToFeature(object native)
        {
            // Anything that is not a native Feature yields null, which callers filter out.
            return (native as Com.Mapbox.Geojson.Feature)?.ToMapFeature();
        }

        private Com.Mapbox.Mapboxsdk.Style.Expressions.Expression GetTrailOpacityExpression(string predicateValue)
        {
            // With no predicate, every feature gets full opacity.
            if (predicateValue == null) return Com.Mapbox.Mapboxsdk.Style.Expressions.Expression.Literal(new Java.Lang.Float(1f));
            // The in test looks for predicateValue followed by a comma inside the feature's
            // vehicleTypes value. For predicateValue bike and vehicleTypes car,bike, the feature
            // gets opacity 1; otherwise it gets 0.2.
            var hasVehiceType = Com.Mapbox.Mapboxsdk.Style.Expressions.Expression.In(Com.Mapbox.Mapboxsdk.Style.Expressions.Expression.Literal(predicateValue + ","), Com.Mapbox.Mapboxsdk.Style.Expressions.Expression.Get("vehicleTypes"));
            var onVehicleType = Com.Mapbox.Mapboxsdk.Style.Expressions.Expression.Literal(new Java.Lang.Float(1f));
            var otherwise = Com.Mapbox.Mapboxsdk.Style.Expressions.Expression.Literal(new Java.Lang.Float(0.2));
            return Com.Mapbox.Mapboxsdk.Style.Expressions.Expression.SwitchCase(hasVehiceType, onVehicleType, otherwise);
        }
    }
}
