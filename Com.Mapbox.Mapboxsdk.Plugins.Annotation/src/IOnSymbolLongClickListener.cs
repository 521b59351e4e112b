/*
 * Declares the managed view of the Java symbol long-click listener, whose single callback takes
 * the Symbol and returns a boolean.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnSymbolLongClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolLongClickListenerInvoker")]
    public interface IOnSymbolLongClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The trailing Z in the JNI signature is the boolean result code, matching the bool
        /// return.
        /// </summary>
        [Register("onAnnotationLongClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Symbol;)Z", "GetOnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolLongClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationLongClick(Symbol symbol);
    }
}
