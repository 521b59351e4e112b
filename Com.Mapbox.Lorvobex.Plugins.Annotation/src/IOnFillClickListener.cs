using System;
using Android.Runtime;
using Com.Mapbox.Lorvobex.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Lorvobex.Plugins.Annotation
{
    /// <summary>
    /// This is the click listener for filled areas. The Java interface name and the invoker type
    /// name must both stay in sync with the binding.
    /// </summary>
    [Register("com/mapbox/lorvobex/plugins/annotation/OnFillClickListener", "", "Com.Mapbox.Lorvobex.Plugins.Annotation.IOnFillClickListenerInvoker")]
    public interface IOnFillClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The descriptor ties this to Fill specifically. Returning true reports the tap as
        /// handled.
        /// </summary>
        [Register("onAnnotationClick", "(Lcom/mapbox/lorvobex/plugins/annotation/Fill;)Z", "GetOnAnnotationClick_Lcom_mapbox_lorvobex_plugins_annotation_Fill_Handler:Com.Mapbox.Lorvobex.Plugins.Annotation.IOnFillClickListenerInvoker, com.mapbox.lorvobex.mapbox_android_plugin_annotation")]
        bool OnAnnotationClick(Fill fill);
    }
}
