/*
 * Binds the Java long-click listener for map annotations into C#. Java calls OnAnnotationLongClick
 * on the managed implementation with the pressed annotation and receives a boolean result.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;
namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnAnnotationLongClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnAnnotationLongClickListenerInvoker")]
    [JavaTypeParameters(new string[] { "T extends com.mapbox.mapboxsdk.plugins.annotation.Annotation" })]
    public interface IOnAnnotationLongClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        // The Java type parameter T is erased here, so the annotation comes in as Java.Lang.Object
        // and needs a cast. The trailing Z in the JNI signature marks the Java boolean return.
        [Register("onAnnotationLongClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Annotation;)Z", "GetOnAnnotationLongClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Annotation_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnAnnotationLongClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationLongClick(Java.Lang.Object p0);
    }
}
