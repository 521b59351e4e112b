using System;
using Android.Runtime;
using Com.Mapbox.Lorvobex.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Lorvobex.Plugins.Annotation
{
    /// <summary>
    /// This is the long-press listener for fills, resolved through its own invoker class.
    /// </summary>
    [Register("com/mapbox/lorvobex/plugins/annotation/OnFillLongClickListener", "", "Com.Mapbox.Lorvobex.Plugins.Annotation.IOnFillLongClickListenerInvoker")]
    public interface IOnFillLongClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The boolean result reports to Java whether the long press on the fill was consumed.
        /// </summary>
        [Register("onAnnotationLongClick", "(Lcom/mapbox/lorvobex/plugins/annotation/Fill;)Z", "GetOnAnnotationLongClick_Lcom_mapbox_lorvobex_plugins_annotation_Fill_Handler:Com.Mapbox.Lorvobex.Plugins.Annotation.IOnFillLongClickListenerInvoker, com.mapbox.lorvobex.mapbox_android_plugin_annotation")]
        bool OnAnnotationLongClick(Fill fill);
    }
}
