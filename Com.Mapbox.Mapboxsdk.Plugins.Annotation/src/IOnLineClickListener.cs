/*
 * Binds the Java click listener for line annotations into C#. Java calls OnAnnotationClick with
 * the clicked Line and gets a boolean back.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnLineClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnLineClickListenerInvoker")]
    public interface IOnLineClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The shared Java name onAnnotationClick takes a Line here, per the JNI signature. The
        /// boolean return maps to Z, and the parameter needs no cast.
        /// </summary>
        [Register("onAnnotationClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Line;)Z", "GetOnAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Line_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnLineClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationClick(Line line);
    }
}
