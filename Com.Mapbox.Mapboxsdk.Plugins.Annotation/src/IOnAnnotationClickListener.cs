/*
 * Binds a Java click-listener interface into C#, so a managed object can receive clicks on map
 * annotations. Java calls OnAnnotationClick with the clicked annotation and receives a boolean
 * back.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnAnnotationClickListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnAnnotationClickListenerInvoker")]
    [JavaTypeParameters(new string[] { "T extends com.mapbox.mapboxsdk.plugins.annotation.Annotation" })]
    public interface IOnAnnotationClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        // The Java interface has a type parameter T bounded by Annotation, but the C# interface is
        // not generic, so the argument arrives as Java.Lang.Object. Implementers must cast it to
        // the concrete annotation type they registered for.
        [Register("onAnnotationClick", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Annotation;)Z", "GetOnAnnotationClick_Lcom_mapbox_mapboxsdk_plugins_annotation_Annotation_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnAnnotationClickListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        bool OnAnnotationClick(Java.Lang.Object p0);
    }
}
