using System;
using Android.Runtime;
using Com.Mapbox.Lorvobex.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Lorvobex.Plugins.Annotation
{
    /// <summary>
    /// This is the click listener for symbols. The registered Java name and invoker type must stay
    /// exact for the runtime to resolve it.
    /// </summary>
    [Register("com/mapbox/lorvobex/plugins/annotation/OnSymbolClickListener", "", "Com.Mapbox.Lorvobex.Plugins.Annotation.IOnSymbolClickListenerInvoker")]
    public interface IOnSymbolClickListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The descriptor binds the parameter to Symbol. Returning true reports the tap as handled.
        /// </summary>
        [Register("onAnnotationClick", "(Lcom/mapbox/lorvobex/plugins/annotation/Symbol;)Z", "GetOnAnnotationClick_Lcom_mapbox_lorvobex_plugins_annotation_Symbol_Handler:Com.Mapbox.Lorvobex.Plugins.Annotation.IOnSymbolClickListenerInvoker, com.mapbox.lorvobex.mapbox_android_plugin_annotation")]
        bool OnAnnotationClick(Symbol symbol);
    }
}
