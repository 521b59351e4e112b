// Stands in for a finger on the legacy map (the Skobbler stand-in's view): the `map tap|longtap LAT LON` and `map select N` lines through the map's listener, and the map's part of `show` (with the breadcrumb trail while it is logged).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using Skobbler.Ngx;
using Skobbler.Ngx.Map;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static partial class Program
    {
        static partial void Map(string[] words, Page page)
        {
            var holder = MapHolder(page);
            var listener = holder?.MapSurfaceListener;
            if (listener == null) { Console.WriteLine("[map] the page shown has no map"); return; }
            var map = holder.MapSurfaceView;
            var inv = CultureInfo.InvariantCulture;
            switch (words.Length)
            {
                case 4 when (words[1] == "tap" || words[1] == "longtap") && double.TryParse(words[2], NumberStyles.Float, inv, out var lat) && double.TryParse(words[3], NumberStyles.Float, inv, out var lon):
                    var point = map.CoordinateToPoint(new SKCoordinate(lon, lat));
                    if (words[1] == "tap") listener.OnSingleTap(point); else listener.OnLongPress(point);
                    break;
                case 3 when words[1] == "select" && int.TryParse(words[2], out var n) && n >= 1 && n <= Shown(map).Count:
                    if (Shown(map)[n - 1] is SKMapCustomPOI poi) listener.OnCustomPOISelected(poi); else listener.OnAnnotationSelected((SKAnnotation)Shown(map)[n - 1]);
                    break;
                default:
                    Console.WriteLine("[map] map tap LAT LON | map longtap LAT LON | map select N (1.." + Shown(map).Count + ")");
                    break;
            }
        }

        static partial void ShowMap(Page page, List<string> lines)
        {
            var map = MapHolder(page)?.MapSurfaceView;
            if (map == null) return;
            var settings = map.MapSettings;
            lines.Add(FormattableString.Invariant($"map: centre {map.MapCenter}, zoom {map.ZoomLevel:0.#}, heading {map.MapBearing:0}, {settings.MapDisplayMode}, follow {settings.FollowerMode}, {map.Polylines.Count} line(s)"));
            if (Skobbler.Ngx.Trail.SKTrailManager.Instance.LogTrail) lines.Add($"breadcrumb: {Skobbler.Ngx.Trail.SKTrailManager.Instance.Points.Count} points");
            var i = 0;
            foreach (var item in Shown(map))
                lines.Add(++i + ". " + (item is SKMapCustomPOI poi
                    ? $"{poi.Category.ToString().Replace("SkpoiCategory", "")} {poi.UniqueID} at {poi.Location}"
                    : $"annotation {((SKAnnotation)item).UniqueID}{Text(((SKAnnotation)item).AnnotationView?.View)} at {((SKAnnotation)item).Location}"));
        }

        /// <summary>The texts an annotation's view shows over its pin (a BuddyTrack rider's letter), each after a space.</summary>
        static string Text(AView view) => view is Android.Widget.TextView text ? " " + text.Text
            : view is AViewGroup group ? string.Concat(Enumerable.Range(0, group.ChildCount).Select(i => Text(group.GetChildAt(i)))) : "";

        /// <summary>The custom POIs, then the annotations, as `show` numbers them.</summary>
        static List<object> Shown(SKMapSurfaceView map) => map.CustomPOIs.Cast<object>().Concat(map.Annotations).ToList();

        /// <summary>The map view in the renderer of the first element of the page that has one.</summary>
        static SKMapViewHolder MapHolder(Element element) =>
            (Platform.GetRenderer(element as VisualElement)?.View is AView view ? Find(view) : null)
            ?? ((IElementController)element).LogicalChildren.Select(MapHolder).FirstOrDefault(h => h != null);

        static SKMapViewHolder Find(AView view) => view as SKMapViewHolder
            ?? (view is AViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(i => Find(group.GetChildAt(i))).FirstOrDefault(h => h != null) : null);
    }
}
