/*
 * Binds the Java click listener for fill annotations into C#. Java calls OnAnnotationClick with
 * the clicked Fill and gets a boolean result back.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnFillClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnFillClickListenerInvoker")]
    public interface IOnFillClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The JNI signature takes a Fill and returns Z, a Java boolean. Because the parameter is
        /// already Fill, no cast from Java.Lang.Object is needed, unlike the generic listener.
        /// </summary>
        [Register("onAnnotationClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Fill;)Z", "GetOnAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Fill_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnFillClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationClick(Fill fill);
    }
}
