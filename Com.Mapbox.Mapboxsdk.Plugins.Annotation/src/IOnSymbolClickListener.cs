/*
 * Binds the Java click listener for symbol annotations into C#. Java calls OnAnnotationClick with
 * the clicked Symbol and gets a boolean back.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnSymbolClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolClickListenerInvoker")]
    public interface IOnSymbolClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The JNI signature narrows the shared onAnnotationClick name to a Symbol parameter with a
        /// Java boolean return, so implementers get a typed Symbol without casting.
        /// </summary>
        [Register("onAnnotationClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Symbol;)Z", "GetOnAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationClick(Symbol symbol);
    }
}
