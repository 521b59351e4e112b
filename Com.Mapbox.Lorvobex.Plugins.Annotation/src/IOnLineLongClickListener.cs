using System;
using Android.Runtime;
using Com.Mapbox.Lorvobex.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Lorvobex.Plugins.Annotation
{
    /// <summary>
    /// This is the long-press listener for lines, resolved through the invoker class named here.
    /// </summary>
    [Register("com/mapbox/lorvobex/plugins/annotation/OnLineLongClickListener", "", "Com.Mapbox.Lorvobex.Plugins.Annotation.IOnLineLongClickListenerInvoker")]
    public interface IOnLineLongClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The boolean result tells Java whether the long press on the line was consumed.
        /// </summary>
        [Register("onAnnotationLongClick", "(Lcom/mapbox/lorvobex/plugins/annotation/Line;)Z", "GetOnAnnotationLongClick_Lcom_mapbox_lorvobex_plugins_annotation_Line_Handler:Com.Mapbox.Lorvobex.Plugins.Annotation.IOnLineLongClickListenerInvoker, com.mapbox.lorvobex.mapbox_android_plugin_annotation")]
        bool OnAnnotationLongClick(Line line);
    }
}
