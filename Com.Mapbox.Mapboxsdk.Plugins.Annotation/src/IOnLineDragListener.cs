/*
 * Binds the Java drag listener for line annotations into C#. Its three callbacks each receive the
 * dragged Line and return void, so nothing is reported back to Java.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnLineDragListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnLineDragListenerInvoker")]
    public interface IOnLineDragListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// Fires for the drag itself. Dispatch goes through the handler getter, invoker type and
        /// assembly named in the connector string, so those must stay in step with the Java side.
        /// </summary>
        [Register("onAnnotationDrag", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Line;)V", "GetOnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Line_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnLineDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDrag(Line line);

        /// <summary>
        /// Members appear in alphabetical order, which implies nothing about when Java calls them.
        /// Only the Line is passed, so drag-wide state belongs to the implementer.
        /// </summary>
        [Register("onAnnotationDragFinished", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Line;)V", "GetOnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Line_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnLineDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDragFinished(Line line);

        /// <summary>
        /// The V at the end of the signature means a void return, so this callback cannot send a
        /// result back to Java.
        /// </summary>
        [Register("onAnnotationDragStarted", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Line;)V", "GetOnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Line_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnLineDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDragStarted(Line line);
    }
}
