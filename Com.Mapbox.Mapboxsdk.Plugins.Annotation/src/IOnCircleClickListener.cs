/*
 * Binds the Java click listener for circle annotations into C#. Java calls OnAnnotationClick with
 * the clicked Circle, already typed, and gets a boolean back.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnCircleClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleClickListenerInvoker")]
    public interface IOnCircleClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The Java method keeps the shared name onAnnotationClick while the JNI signature narrows
        /// the parameter to Circle. The Register strings must match that name and signature
        /// exactly, or Java calls will not reach this method.
        /// </summary>
        [Register("onAnnotationClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)Z", "GetOnAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationClick(Circle circle);
    }
}
