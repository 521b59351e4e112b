/*
 * Bridges the Java circle drag callbacks to three independent managed handlers for drag start,
 * move and finish. The constructor creates the Java peer and then stores the sender. Each callback
 * reads only its own handler field and raises it with that sender and new args wrapping the
 * circle; a null field makes that callback do nothing.
 */
using System;
using Android.Runtime;


namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation {
	[global::Android.Runtime.Register ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnCircleDragListenerImplementor")]
	internal sealed class IOnCircleDragListenerImplementor : global::Java.Lang.Object, global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.IOnCircleDragListener {
		object sender;

		public EventHandler<AnnotationDragEventArgs> OnAnnotationDragHandler;
		public EventHandler<AnnotationDragFinishedEventArgs> OnAnnotationDragFinishedHandler;
		public EventHandler<AnnotationDragStartedEventArgs> OnAnnotationDragStartedHandler;
		public IOnCircleDragListenerImplementor (object sender) :
			base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/mapbox/mapboxsdk/plugins/annotation/OnCircleDragListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (this.Handle, "()V");
			this.sender = sender;
		}

		/// <summary>
		/// The field is copied to a local before the null check, so a handler removed between check
		/// and call cannot cause a null invocation.
		/// </summary>
		public void OnAnnotationDrag (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			var __h = OnAnnotationDragHandler;
			if (__h != null)
				__h (sender, new AnnotationDragEventArgs (circle));
		}

		public void OnAnnotationDragFinished (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			var __h = OnAnnotationDragFinishedHandler;
			if (__h != null)
				__h (sender, new AnnotationDragFinishedEventArgs (circle));
		}

		public void OnAnnotationDragStarted (global::Com.Mapbox.Mapboxsdk.Plugins.Annotation.Circle circle)
		{
			var __h = OnAnnotationDragStartedHandler;
			if (__h != null)
				__h (sender, new AnnotationDragStartedEventArgs (circle));
		}

		/// <summary>
		/// Empty only when all three handlers are null; any single attached handler keeps the
		/// listener non-empty.
		/// </summary>
		internal static bool __IsEmpty (IOnCircleDragListenerImplementor value)
		{
			return value.OnAnnotationDragHandler == null && value.OnAnnotationDragFinishedHandler == null && value.OnAnnotationDragStartedHandler == null;
		}
	}
}
