using System;
using Android.Runtime;
using Com.Mapbox.Lorvobex.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Lorvobex.Plugins.Annotation
{
    /// <summary>
    /// This is the click listener for lines. The Java interface name and the invoker type name must
    /// remain exact.
    /// </summary>
    [Register("com/mapbox/lorvobex/plugins/annotation/OnLineClickListener", "", "Com.Mapbox.Lorvobex.Plugins.Annotation.IOnLineClickListenerInvoker")]
    public interface IOnLineClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The descriptor binds the parameter to Line. Returning true reports the tap as handled.
        /// </summary>
        [Register("onAnnotationClick", "(Lcom/mapbox/lorvobex/plugins/annotation/Line;)Z", "GetOnAnnotationClick_Lcom_mapbox_lorvobex_plugins_annotation_Line_Handler:Com.Mapbox.Lorvobex.Plugins.Annotation.IOnLineClickListenerInvoker, com.mapbox.lorvobex.mapbox_android_plugin_annotation")]
        bool OnAnnotationClick(Line line);
    }
}
