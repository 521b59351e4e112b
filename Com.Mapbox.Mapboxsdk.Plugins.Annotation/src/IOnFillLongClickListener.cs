/*
 * Binds the Java long-click listener for fill annotations into C#. Java passes the pressed Fill to
 * OnAnnotationLongClick and reads the boolean it returns.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnFillLongClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnFillLongClickListenerInvoker")]
    public interface IOnFillLongClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The method name and the Fill-typed JNI signature must stay exactly as registered.
        /// Otherwise Java calls cannot be matched to this managed method.
        /// </summary>
        [Register("onAnnotationLongClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Fill;)Z", "GetOnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Fill_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnFillLongClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationLongClick(Fill fill);
    }
}
