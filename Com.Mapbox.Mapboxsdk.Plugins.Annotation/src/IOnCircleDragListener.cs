/*
 * Binds the Java drag listener for circle annotations into C#, with three callbacks that each
 * receive the dragged Circle. Every callback returns void, marked V in its JNI signature, so
 * nothing is passed back to Java.
 */
using System;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Plugins.Annotation;
using Java.Interop;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    [Register("com/mapbox/mapboxsdk/plugins/annotation/OnCircleDragListener", "", "Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListenerInvoker")]
    public interface IOnCircleDragListener : IJavaObject, IDisposable, IJavaPeerable
    {
        /// <summary>
        /// Fires for the drag itself. The connector string names the handler getter and the invoker
        /// type plus assembly that the Android runtime uses to route the Java call to this managed
        /// method.
        /// </summary>
        [Register("onAnnotationDrag", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)V", "GetOnAnnotationDrag_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDrag(Circle circle);

        /// <summary>
        /// The members are declared in alphabetical order, so their order here says nothing about
        /// the order in which Java invokes them.
        /// </summary>
        [Register("onAnnotationDragFinished", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)V", "GetOnAnnotationDragFinished_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDragFinished(Circle circle);

        /// <summary>
        /// Like the other two callbacks, this one takes only the Circle, so any state spanning a
        /// whole drag must be kept by the implementer.
        /// </summary>
        [Register("onAnnotationDragStarted", "(Lcom/mapbox/mapboxsdk/plugins/annotation/Circle;)V", "GetOnAnnotationDragStarted_Lcom_mapbox_mapboxsdk_plugins_annotation_Circle_Handler:Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListenerInvoker, com.mapbox.mapboxsdk.mapbox_android_plugin_annotation")]
        void OnAnnotationDragStarted(Circle circle);
    }
}
