// Stands in for Mapbox's Android core library: the app only imports its location namespace.
namespace Com.Mapbox.Android.Core.Location { internal static class NamespaceMarker { } }
