/*
 * Declares the managed view of the Java symbol drag listener, with three callbacks for a drag
 * starting, moving and finishing, each taking the dragged Symbol and returning nothing.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    /// <summary>
    /// The third Register argument names the invoker type used to wrap a Java object implementing
    /// this interface when it reaches managed code.
    /// </summary>
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnSymbolDragListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListenerInvoker")]
    public interface IOnSymbolDragListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// The connector names a static handler getter on the invoker and its assembly; the
        /// signature means one Symbol argument and a void result.
        /// </summary>
        [Register("onAnnotationDrag", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Symbol;)V", "GetOnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDrag(Symbol symbol);

        [Register("onAnnotationDragFinished", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Symbol;)V", "GetOnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDragFinished(Symbol symbol);

        [Register("onAnnotationDragStarted", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Symbol;)V", "GetOnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Symbol_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnSymbolDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDragStarted(Symbol symbol);
    }
}
