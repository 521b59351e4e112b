/*
 * Describes a set of map layers, chosen by a regex over layer ids, together with the visibility,
 * filter values and trail-opacity settings to apply to them. Stored properties raise
 * PropertyChanged only when the value actually changes. The two trail-opacity setters do not store
 * anything and forward their argument straight to an event.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace DalleVik.Portable.Map.Mapbox
{
    public class LayerSelector : INotifyPropertyChanged
    {
        Regex pattern;
        bool layerVisibility;
        float? allOffRoadTrailLayerLineOpacity;
        FilterProperties filterVariables = new FilterProperties();

        /// <summary>
        /// Private, so instances come only from the factory methods below, which build the regex
        /// text.
        /// </summary>
        private LayerSelector(string pattern)
        {
            Pattern = new Regex(pattern);
        }

        public static LayerSelector IdStartsWith(string prefix)
        {
            // The prefix is inserted as regex text without escaping, so characters such as "."
            // keep their regex meaning. IdStartsWith("road") matches "road-main" but not
            // "main-road".
            return new LayerSelector("^" + prefix);
        }

        public static LayerSelector IdEquals(string name)
        {
            // Anchored at both ends: IdEquals("road") gives "^road$", which matches "road" but not
            // "road-main".
            return new LayerSelector("^" + name + "$");
        }

        //! NOTE: Any non valid names? such as empty strings?..returns the regular expression "" which indicates "select all layers"
        public static LayerSelector IdContains(string keyphrase)
        {
            return new LayerSelector((keyphrase ?? "")); //pattern="" indicates to select all layers
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Regex Pattern
        {
            get { return pattern; }
            private set
            {
                if (object.Equals(pattern, value)) return;

                pattern = value;
                OnPropertyChanged();
            }
        }

        public bool LayerVisibility
        {
            get { return layerVisibility; }
            set
            {
                if (layerVisibility == value) return;

                layerVisibility = value;
                OnPropertyChanged();
            }
        }

        public float? AllOffRoadTrailLayerLineOpacity
        {
            get { return allOffRoadTrailLayerLineOpacity; }
            set
            {
                if (Nullable.Equals(allOffRoadTrailLayerLineOpacity, value)) return;

                allOffRoadTrailLayerLineOpacity = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<TrailOpacityChangedEventArgs> TrailOpacityChanged;
        /// <summary>
        /// Write-only: the value is not kept, and the event fires on every assignment, even when
        /// the value is equal to the previous one.
        /// </summary>
        public TrailOpacityChangedEventArgs TrailOpacity { set { TrailOpacityChanged?.Invoke(this, value); } }
        public event EventHandler<TrailOpacityChangedEventArgs> DesignatedTrailOpacityChanged;
        public TrailOpacityChangedEventArgs DesignatedTrailOpacity { set { DesignatedTrailOpacityChanged?.Invoke(this, value); } }

        public FilterProperties FilterVariables
        {
            get { return filterVariables; }
            set
            {
                // Neither FilterProperties nor ReadOnlyCollection overrides Equals, so this is a
                // reference check. A new instance with the same pairs still raises
                // PropertyChanged.
                if (object.Equals(filterVariables, value)) return;

                filterVariables = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, which LayerSelectorMirror
        /// compares against nameof(...) to decide what to re-apply.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
