/*
 * Binds the Java drag listener for fill annotations into C#. Its three void callbacks each receive
 * the Fill being dragged. Nothing flows back to Java from any of them.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnFillDragListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnFillDragListenerInvoker")]
    public interface IOnFillDragListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// Fires for the drag itself. The runtime finds this method through the handler getter and
        /// invoker type named in the connector string, not through the C# method name.
        /// </summary>
        [Register("onAnnotationDrag", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Fill;)V", "GetOnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Fill_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnFillDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDrag(Fill fill);

        /// <summary>
        /// Declaration order is alphabetical and does not fix call order. Each callback gets only
        /// the Fill, so any per-drag state must be held by the implementer.
        /// </summary>
        [Register("onAnnotationDragFinished", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Fill;)V", "GetOnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Fill_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnFillDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDragFinished(Fill fill);

        /// <summary>
        /// The signature ends in V, so this callback returns nothing to Java, like its two
        /// siblings.
        /// </summary>
        [Register("onAnnotationDragStarted", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Fill;)V", "GetOnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Fill_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnFillDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDragStarted(Fill fill);
    }
}
