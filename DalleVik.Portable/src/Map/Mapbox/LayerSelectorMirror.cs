/*
 * Applies one LayerSelector's settings to the map while the mirror is enabled. Enabling subscribes
 * to the selector's property and opacity events, can bind the matching layers to a dynamic source,
 * and then pushes the current visibility and filters so the map matches at once. Later changes
 * arrive through the handlers. Disabling only unsubscribes and leaves the map's layer state as it
 * was last set.
 */
using DalleVik.Portable.Extensions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using DalleVik.Portable.PageModels;
using System.Diagnostics;

namespace DalleVik.Portable.Map.Mapbox
{
    public class LayerSelectorMirror : Mirror<LayerSelector>
    {
        private readonly IMapbox map;
        private readonly string dynamicSourceName;

        public LayerSelectorMirror(IMapbox map, LayerSelector layer, string dynamicSourceName)
        {
            this.map = map;
            this.Subject = layer;
            this.dynamicSourceName = dynamicSourceName;
        }

        protected override void OnEnablingMirror()
        {
            ((INotifyPropertyChanged)Subject).PropertyChanged += new PropertyChangedEventHandler(OnLayerPropertyChanged);
            Subject.TrailOpacityChanged += OnTrailOpacityChanged;
            Subject.DesignatedTrailOpacityChanged += OnNonDesignatedTrailOpacityChanged;

            // A null source name skips binding, but visibility and filters are still applied
            // below.
            if (dynamicSourceName != null)
                map.BindLayersToSource(Subject.Pattern, dynamicSourceName);

            var layer = Subject;

            map.ShowLayers(layer.Pattern, layer.LayerVisibility);
            map.ShowFeatures(layer.Pattern, layer.FilterVariables);
        }

        protected override void OnDisablingMirror()
        {
            ((INotifyPropertyChanged)Subject).PropertyChanged -= new PropertyChangedEventHandler(OnLayerPropertyChanged);
            Subject.TrailOpacityChanged -= OnTrailOpacityChanged;
            Subject.DesignatedTrailOpacityChanged -= OnNonDesignatedTrailOpacityChanged;
        }

        void OnLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var layer = sender as LayerSelector;

            if (layer == null)
                return;

            // Only LayerVisibility and FilterVariables are re-applied. Changes to
            // AllOffRoadTrailLayerLineOpacity raise PropertyChanged but make no map call here.
            if (e.PropertyName == nameof(layer.LayerVisibility))
                map.ShowLayers(layer.Pattern, layer.LayerVisibility);
            else if (e.PropertyName == nameof(layer.FilterVariables))
                map.ShowFeatures(layer.Pattern, layer.FilterVariables.ToArray());
        }

        void OnTrailOpacityChanged(object sender, TrailOpacityChangedEventArgs eventArgs)
        {            
            var layer = sender as LayerSelector;
            
            if (layer == null)
                return;

            PrintDebugOutput(layer.Pattern);

            string vehicleClassCode = eventArgs.VehicleClassCode;

            // In full-opacity mode the vehicle class is dropped: null is passed to the map instead
            // of the code from the event.
            if (eventArgs.ShowAllORVTrailsInFullOpacity)
                vehicleClassCode = null;
                    
            map.SetTrailLayerLineOpacity(layer.Pattern, vehicleClassCode);
        }

        void OnNonDesignatedTrailOpacityChanged(object sender, TrailOpacityChangedEventArgs eventArgs)
        {
            var layer = sender as LayerSelector;

            if (layer == null)
                return;

            PrintDebugOutput(layer.Pattern);

            map.SetDesignatedTrailLayerLineOpacity(layer.Pattern, eventArgs.ShowInPartialOpacity);
        }

        /// <summary>
        /// CallerMemberName makes the logged name the handler that called this. Nothing is written
        /// unless TrailOpacityMapPlugin.ShowOpacityDebugOutput is set.
        /// </summary>
        void PrintDebugOutput(Regex layerPattern, [CallerMemberName] string methodName = "")
        {
            if (TrailOpacityMapPlugin.ShowOpacityDebugOutput)
                Debug.WriteLine($"{methodName}-----------selector: {layerPattern}-----------------");
        }
    }
}
