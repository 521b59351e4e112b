using System;
using Android.Runtime;
using Com.Mapbox.Lorvobex.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Lorvobex.Plugins.Annotation
{
    /// <summary>
    /// This is the long-press listener for symbols, resolved through its own invoker class.
    /// </summary>
    [Register("com/mapbox/lorvobex/plugins/annotation/OnSymbolLongClickListener", "", "Com.Mapbox.Lorvobex.Plugins.Annotation.IOnSymbolLongClickListenerInvoker")]
    public interface IOnSymbolLongClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The boolean result tells Java whether the long press on the symbol was consumed.
        /// </summary>
        [Register("onAnnotationLongClick", "(Lcom/mapbox/lorvobex/plugins/annotation/Symbol;)Z", "GetOnAnnotationLongClick_Lcom_mapbox_lorvobex_plugins_annotation_Symbol_Handler:Com.Mapbox.Lorvobex.Plugins.Annotation.IOnSymbolLongClickListenerInvoker, com.mapbox.lorvobex.mapbox_android_plugin_annotation")]
        bool OnAnnotationLongClick(Symbol symbol);
    }
}
