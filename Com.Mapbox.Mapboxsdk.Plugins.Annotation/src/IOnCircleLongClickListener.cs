/*
 * Binds the Java long-click listener for circle annotations into C#. Java passes the pressed
 * Circle to OnAnnotationLongClick and receives a boolean.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnCircleLongClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleLongClickListenerInvoker")]
    public interface IOnCircleLongClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The Java name onAnnotationLongClick, the Circle-typed signature and this method are tied
        /// together through Register. Changing either string breaks dispatch from Java.
        /// </summary>
        [Register("onAnnotationLongClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)Z", "GetOnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleLongClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationLongClick(Circle circle);
    }
}
