/*
 * Holds the building plugin's debug flag, mapped to its Java DEBUG field.
 */
namespace Com.Mapbox.Mapboxsdk.Plugins.Building {
    public sealed partial class BuildConfig {
        [global::Android.Runtime.Register ("DEBUG")]
        public const bool Debug = false;

    }
}
