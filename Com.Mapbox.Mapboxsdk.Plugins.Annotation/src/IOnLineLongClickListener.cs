/*
 * Binds the Java long-click listener for line annotations into C#. Java passes the pressed Line to
 * OnAnnotationLongClick and receives a boolean.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnLineLongClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnLineLongClickListenerInvoker")]
    public interface IOnLineLongClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The registered Java name and the Line-typed signature must stay unchanged for Java calls
        /// to reach this method. The Z maps to the bool return.
        /// </summary>
        [Register("onAnnotationLongClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Line;)Z", "GetOnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Line_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnLineLongClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationLongClick(Line line);
    }
}
